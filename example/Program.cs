// Example host: does a Delphi host's part with the COM class PipelineDealsDatasourceDelphiComDll.
// Log and progress go to stderr, the records to stdout as JSON.
// Usage: PipelineDealsExample '{"ApiKey": "...", "ApiUrl": "http://127.0.0.1:5080"}'
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.PipelineDeals.DelphiComDll;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using System;

namespace BravaLor.Datasources.PipelineDeals.Example
{
    public static class Program
    {
        /// <summary>
        /// Records asked for in each ReadNextData call. The loop keeps calling until
        /// FinishedReading, so this sets only the size of each JSON array, not how many records are
        /// read in all.
        /// </summary>
        private const int constPortion = 100;

        public static void Main(string[] args)
        {
            var comObject = new PipelineDealsDatasourceDelphiComDll();
            // The level arrives as an int through the COM event, so it is cast back to
            // DatasourceLogLevel to print its name.
            comObject.OnLog += (Level, Message) => Console.Error.WriteLine($"{(DatasourceLogLevel)Level}: {Message}");
            comObject.OnProgressInfo += (Message, Progress, TotalRecords) => Console.Error.WriteLine($"{Message}: {Progress} of {TotalRecords}");
            IDatasourceDelphiComDll datasource = comObject;

            // args[0] is the settings JSON; with no argument this throws IndexOutOfRangeException.
            // The string Initialize returns is not used.
            datasource.Initialize(args[0], true);
            Console.Error.WriteLine($"Fields: {datasource.AutoCreateFields()}");
            Console.Error.WriteLine($"Endpoints: {datasource.GetInfo("{}")}");
            Console.Error.WriteLine($"Total records: {datasource.GetTotalRecords()}");
            datasource.PrepareForRead();
            var records = new JArray();
            while (!datasource.FinishedReading)
            {
                // Each call returns a JSON array string. Its elements are gathered into one array,
                // which is printed to stdout only after FinalizeDatasource.
                foreach (var record in JArray.Parse(datasource.ReadNextData(constPortion)))
                {
                    records.Add(record);
                }
            }
            datasource.FinalizeDatasource();
            Console.WriteLine(records);
        }
    }
}
