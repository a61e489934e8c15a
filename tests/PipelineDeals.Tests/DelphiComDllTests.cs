using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.PipelineDeals.DelphiComDll;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BravaLor.Datasources.PipelineDeals.Tests
{
    public class DelphiComDllTests
    {
        [Fact]
        public void The_COM_class_reads_the_records_as_json_and_raises_progress()
        {
            var comObject = new PipelineDealsDatasourceDelphiComDll();
            var progress = new List<string>();
            comObject.OnProgressInfo += (Message, Progress, TotalRecords) => progress.Add($"{Message}: {Progress}/{TotalRecords}");
            IDatasourceDelphiComDll datasource = comObject;
            var data = new JObject
            {
                ["companies"] = new JArray(ReadingTests.Company(1, "p1")),
                ["people"] = new JArray(ReadingTests.Person(2, "Ann", "Lee", null, null, "p2"))
            };

            using (ReadingTests.StartApi(data, out string apiUrl))
            {
                datasource.Initialize(new JObject { ["ApiKey"] = ReadingTests.ApiKey, ["ApiUrl"] = apiUrl }.ToString(), true);
                datasource.PrepareForRead();
                // The portion of 10 is larger than the two records served, so the assertions below
                // expect this single call to read both endpoints.
                var records = JArray.Parse(datasource.ReadNextData(10));

                Assert.True(datasource.FinishedReading);
                Assert.Equal(new[] { "Co1 p1", "Ann Lee p2" }, records.Select(r => $"{r["DisplayName"]} {r["PhoneNumber"]}"));
                // The counts are running totals over both endpoints: the person's event reports
                // 2/2, not 1/1.
                Assert.Equal(new[] { "Reading Data from Companies: 1/1", "Reading Data from People: 2/2" }, progress);
            }
        }
    }
}
