using BravaLor.Datasources.PipelineDeals.RUS2015;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Interface;
using Newtonsoft.Json.Linq;
using PipelineDealsApi;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BravaLor.Datasources.PipelineDeals.Tests
{
    public class ReadingTests
    {
        internal const string ApiKey = "test-key";

        /// <summary>
        /// Starts the API stand-in on a free loopback port; ApiUrl points a datasource at it.
        /// </summary>
        internal static PipelineDealsApiStandIn StartApi(JObject Data, out string ApiUrl)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ApiUrl = $"http://127.0.0.1:{port}";
            return new PipelineDealsApiStandIn(port, ApiKey, Data);
        }

        internal static JObject Company(int Id, string Phone1, string Fax = null, string Phone4 = null)
        {
            // phone2 and phone3 are always null here; the first fact expects records only for the
            // non-null fax, phone1 and phone4, in that order.
            return new JObject { ["id"] = Id, ["name"] = $"Co{Id}", ["fax"] = Fax, ["phone1"] = Phone1, ["phone2"] = null, ["phone3"] = null, ["phone4"] = Phone4 };
        }

        internal static JObject Person(int Id, string FirstName, string LastName, string Fax, string HomePhone, string Phone)
        {
            // mobile is always null; in the first fact DisplayName comes from first_name alone for
            // Ann and from last_name alone for Bo, whose other name is null.
            return new JObject { ["id"] = Id, ["first_name"] = FirstName, ["last_name"] = LastName, ["fax"] = Fax, ["home_phone"] = HomePhone, ["mobile"] = null, ["phone"] = Phone };
        }

        private static List<string> ReadAll(IDatasource Datasource, int Portion)
        {
            var records = new List<string>();
            // The cap of 100 calls keeps a datasource that never sets FinishedReading from looping
            // forever; the assert after the loop then fails instead.
            for (int call = 0; call < 100 && !Datasource.FinishedReading; call++)
            {
                // Before each call the count must be a whole number of portions, so only the last
                // call may give fewer. Example: 206 records in portions of 50 pass at 0, 50, 100,
                // 150 and 200, and the call giving 6 must set FinishedReading.
                Assert.Equal(0, records.Count % Portion);
                // JObject.FromObject turns each returned object into JSON, whatever its type, so
                // its six fields can be read by name.
                records.AddRange(Datasource.ReadNextData(Portion).Select(JObject.FromObject).Select(r =>
                    $"{r["Identifier"]}|{r["DisplayName"]}|{r["Type"]}|{r["PhoneNumber"]}|{r["PhoneLabel"]}|{r["PopUpUri"]}"));
            }
            Assert.True(Datasource.FinishedReading);
            return records;
        }

        /// <summary>
        /// Progress and Log may be null; the null-conditional Add lets a fact ignore either event.
        /// </summary>
        private static IDatasource Prepared(string ApiUrl, string Key, List<string> Progress = null, List<string> Log = null)
        {
            var datasource = new PipelineDealsSimpleDatasource();
            datasource.OnProgressInfo += (sender, e) => Progress?.Add($"{e.Progress}/{e.TotalRecords}");
            datasource.OnLog += (sender, e) => Log?.Add(e.Message);
            datasource.Initialize(new JObject { ["ApiKey"] = Key, ["ApiUrl"] = ApiUrl }.ToString(), true);
            datasource.PrepareForRead();
            return datasource;
        }

        [Fact]
        public void Reads_every_page_of_companies_then_people_in_portions_with_summed_progress()
        {
            var companies = new JArray(Enumerable.Range(1, 201).Select(i => Company(i, $"p{i}")));
            companies[0] = Company(1, "p1", "f1", "q1");
            var people = new JArray(Person(7, "Ann", null, null, "h7", "p7"), Person(8, null, "Bo", "f8", null, null));
            var progress = new List<string>();
            var log = new List<string>();

            using (StartApi(new JObject { ["companies"] = companies, ["people"] = people }, out string apiUrl))
            {
                var records = ReadAll(Prepared(apiUrl, ApiKey, progress, log), 50);

                // Company 1 has three phones and companies 2 to 201 one each, giving 203 records.
                // Ann gives two more and Bo one, for 206 in all.
                Assert.Equal(206, records.Count);
                Assert.Equal(new[]
                {
                    "1|Co1|Company|f1|fax|https://www.pipelinedeals.com/companies/1",
                    "1|Co1|Company|p1|phone1|https://www.pipelinedeals.com/companies/1",
                    "1|Co1|Company|q1|phone4|https://www.pipelinedeals.com/companies/1",
                    "2|Co2|Company|p2|phone1|https://www.pipelinedeals.com/companies/2"
                }, records.Take(4));
                // Company n sits at index n + 1 from company 2 on, so index 202 is company 201,
                // followed by the people.
                Assert.Equal(new[]
                {
                    "201|Co201|Company|p201|phone1|https://www.pipelinedeals.com/companies/201",
                    "7|Ann|Person|h7|home_phone|https://www.pipelinedeals.com/people/7",
                    "7|Ann|Person|p7|phone|https://www.pipelinedeals.com/people/7",
                    "8|Bo|Person|f8|fax|https://www.pipelinedeals.com/people/8"
                }, records.Skip(202));
                // Totals run over both endpoints: the first companies page gives 200 of 201 and
                // the second 201 of 201. The people page then adds 2 to both counts, giving
                // 203/203.
                Assert.Equal(new[] { "200/201", "201/201", "203/203" }, progress);
                Assert.Contains("Read data from Endpoint \"People\"", log);
            }
        }

        [Fact]
        public void A_full_last_page_and_an_empty_endpoint_each_end_after_one_more_request()
        {
            var companies = new JArray(Enumerable.Range(1, 200).Select(i => Company(i, $"p{i}")));
            var progress = new List<string>();

            using (StartApi(new JObject { ["companies"] = companies, ["people"] = new JArray() }, out string apiUrl))
            {
                Assert.Equal(200, ReadAll(Prepared(apiUrl, ApiKey, progress), 100).Count);
                // Three progress events, all 200/200: after the full first companies page, no
                // later event adds records, including the one for the empty people endpoint.
                Assert.Equal(new[] { "200/200", "200/200", "200/200" }, progress);
            }
        }

        [Fact]
        public void A_wrong_key_ends_in_AuthorizationFailedException()
        {
            using (StartApi(new JObject { ["companies"] = new JArray(), ["people"] = new JArray() }, out string apiUrl))
            {
                Assert.Throws<AuthorizationFailedException>(() => Prepared(apiUrl, "wrong-key").ReadNextData(10));
            }
        }
    }
}
