// Stand-in for the host framework's exception for a refused login, which cannot be had here.
using System;

namespace BravaLor.Datasources.RUS2015.Exceptions
{
    public class AuthorizationFailedException : Exception
    {
        public AuthorizationFailedException(string Message) : base(Message)
        {
        }
    }
}
