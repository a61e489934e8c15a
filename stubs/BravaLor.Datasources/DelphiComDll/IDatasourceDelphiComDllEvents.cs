// Stand-in for the host framework's COM event interface, which cannot be had here: the events a
// Delphi host receives.
namespace BravaLor.Datasources.DelphiComDll.Interface
{
    public interface IDatasourceDelphiComDllEvents
    {
        void OnLog(int Level, string Message);
        void OnProgressInfo(string Message, int Progress, int TotalRecords);
    }
}
