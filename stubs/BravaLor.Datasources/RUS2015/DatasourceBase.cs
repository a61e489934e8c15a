// Stand-in for the host framework's datasource base class, which cannot be had here: each public
// call a host makes hands on to the subclass, and the fire methods raise the events.
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using System;
using System.Collections.Generic;

namespace BravaLor.Datasources.RUS2015
{
    public abstract class DatasourceBase
    {
        public event EventHandler<DatasourceLogEventArgs> OnLog;
        public event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        protected event EventHandler<DatasourceEndpointProgressInfoEventArgs> OnEndpointProgressInfo;

        public bool FinishedReading { get; protected set; }

        public string Initialize(string JsonDatasourceSettings, bool FullImport) => DatasourceInitialize(JsonDatasourceSettings, FullImport);
        public IEnumerable<DatasourceField> AutoCreateFields() => DatasourceAutoCreateFields();
        public int GetTotalRecords() => DatasourceGetTotalRecords();
        public void PrepareForRead() => DatasourcePrepareForRead();
        public IEnumerable<object> ReadNextData(int Portion) => DatasourceReadNextData(Portion);
        public void FinalizeDatasource() => DatasourceFinalize();
        public object GetInfo(string JsonDatasourceGetInfoRequest) => DatasourceGetInfo(JsonDatasourceGetInfoRequest);

        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract int DatasourceGetTotalRecords();
        protected abstract void DatasourcePrepareForRead();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected abstract void DatasourceFinalize();
        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);

        protected void fireLog(DatasourceLogLevel Level, string Message)
        {
            OnLog?.Invoke(this, new DatasourceLogEventArgs() { Level = Level, Message = Message });
        }

        protected void fireProgressInfo(string Message, int Progress, int? TotalRecords)
        {
            OnProgressInfo?.Invoke(this, new DatasourceProgressInfoEventArgs() { Message = Message, Progress = Progress, TotalRecords = TotalRecords });
        }

        protected void fireDatasourceEndpointProgressInfo(int Progress, int TotalRecords)
        {
            OnEndpointProgressInfo?.Invoke(this, new DatasourceEndpointProgressInfoEventArgs() { Progress = Progress, TotalRecords = TotalRecords });
        }
    }
}
