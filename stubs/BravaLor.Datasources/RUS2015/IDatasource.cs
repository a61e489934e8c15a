// Stand-in for the host framework's datasource interface, which cannot be had here: what a host
// calls on a datasource.
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using System;
using System.Collections.Generic;

namespace BravaLor.Datasources.RUS2015.Interface
{
    public interface IDatasource
    {
        event EventHandler<DatasourceLogEventArgs> OnLog;
        event EventHandler<DatasourceProgressInfoEventArgs> OnProgressInfo;
        bool FinishedReading { get; }
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        IEnumerable<DatasourceField> AutoCreateFields();
        int GetTotalRecords();
        void PrepareForRead();
        IEnumerable<object> ReadNextData(int Portion);
        void FinalizeDatasource();
        object GetInfo(string JsonDatasourceGetInfoRequest);
    }
}
