// Stand-in for the host framework's COM adapter, which cannot be had here: it hands each call of
// a Delphi host on to the IDatasource that a COM class hands it, with lists as JSON strings, and
// raises the datasource's log and progress events as those of IDatasourceDelphiComDllEvents.
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json;

namespace BravaLor.Datasources.DelphiComDll
{
    public delegate void OnLogEventHandler(int Level, string Message);
    public delegate void OnProgressInfoEventHandler(string Message, int Progress, int TotalRecords);

    public class ConvertIDatasourceToDelphiComDll : IDatasourceDelphiComDll
    {
        private readonly IDatasource _datasource;

        public event OnLogEventHandler OnLog;
        public event OnProgressInfoEventHandler OnProgressInfo;

        public ConvertIDatasourceToDelphiComDll(IDatasource Datasource)
        {
            _datasource = Datasource;
            _datasource.OnLog += (sender, e) => OnLog?.Invoke((int)e.Level, e.Message);
            _datasource.OnProgressInfo += (sender, e) => OnProgressInfo?.Invoke(e.Message, e.Progress, e.TotalRecords ?? -1);
        }

        public bool FinishedReading => _datasource.FinishedReading;
        public string Initialize(string JsonDatasourceSettings, bool FullImport) => _datasource.Initialize(JsonDatasourceSettings, FullImport);
        public string AutoCreateFields() => JsonConvert.SerializeObject(_datasource.AutoCreateFields());
        public string GetInfo(string JsonDatasourceGetInfoRequest) => JsonConvert.SerializeObject(_datasource.GetInfo(JsonDatasourceGetInfoRequest));
        public int GetTotalRecords() => _datasource.GetTotalRecords();
        public void PrepareForRead() => _datasource.PrepareForRead();
        public string ReadNextData(int Portion) => JsonConvert.SerializeObject(_datasource.ReadNextData(Portion));
        public void FinalizeDatasource() => _datasource.FinalizeDatasource();
    }
}
