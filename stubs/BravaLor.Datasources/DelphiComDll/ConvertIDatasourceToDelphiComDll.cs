// Stand-in for the host framework's COM adapter, which cannot be had here: it wraps the
// IDatasource that a COM class hands it.
using BravaLor.Datasources.RUS2015.Interface;

namespace BravaLor.Datasources.DelphiComDll
{
    public class ConvertIDatasourceToDelphiComDll
    {
        private readonly IDatasource _datasource;

        public ConvertIDatasourceToDelphiComDll(IDatasource Datasource)
        {
            _datasource = Datasource;
        }
    }
}
