// Stand-in for the host framework's COM interface, which cannot be had here: the calls a Delphi
// host makes on a datasource's COM class, with lists passed as JSON strings.
namespace BravaLor.Datasources.DelphiComDll.Interface
{
    public interface IDatasourceDelphiComDll
    {
        bool FinishedReading { get; }
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        string AutoCreateFields();
        string GetInfo(string JsonDatasourceGetInfoRequest);
        int GetTotalRecords();
        void PrepareForRead();
        string ReadNextData(int Portion);
        void FinalizeDatasource();
    }
}
