/*
 * Pages through a PipelineDeals JSON list endpoint and hands its entries out in portions of the
 * size the caller asks for. A derived datasource picks one of the two built-in endpoints and calls
 * InitializePipelineDeals to reset the paging state. It then calls ReadNextDataFromPipelineDeals
 * again and again, while downloaded entries wait in a buffer until they are asked for.
 * FinishedReadingEndpoint turns true once the last page has arrived and a read ran short, which
 * tells the derived class to move on. Each fetched page raises an endpoint progress event with the
 * running entry count.
 */
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Exceptions;

using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    public abstract class PipelineDealsDatasourceBase : DatasourceBase
    {
        #region "members"
        private PipelineDealsSettingsBase _settings;
        private PipelineDealsEndpoint _endpoint;
        /// <summary>
        /// Entries downloaded but not yet returned; pages are appended at the end and portions are
        /// taken from the front, so API order is kept.
        /// </summary>
        private List<JToken> _unprocessedData;
        /// <summary>
        /// Next page number to request; starts at 1 and grows by one per request.
        /// </summary>
        private int _pageOffset;
        /// <summary>
        /// Running count of entries downloaded from the current endpoint, reported in the progress
        /// event.
        /// </summary>
        private int _progress;
        /// <summary>
        /// Set when a page brings fewer than constApiLimit entries; no further requests are made
        /// for this endpoint.
        /// </summary>
        private bool _finishedDownloading;
        /// <summary>
        /// Set only after downloading is finished and a read could not fill its portion.
        /// </summary>
        private bool _finishedReadingEndpoint;

        private List<PipelineDealsEndpoint> _endpoints;
        #endregion

        #region "constants"

        /// <summary>
        /// Page size sent as per_page; a page shorter than this counts as the last page.
        /// </summary>
        private const int constApiLimit = 200;

        #endregion
        #region "abstract"
        protected abstract override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);

        protected abstract override IEnumerable<DatasourceField> DatasourceAutoCreateFields();

        protected abstract override int DatasourceGetTotalRecords();

        protected abstract override void DatasourcePrepareForRead();

        protected abstract override IEnumerable<object> DatasourceReadNextData(int Portion);

        protected abstract override void DatasourceFinalize();
        #endregion

        public PipelineDealsDatasourceBase() : base()
        {
            // Endpoints are read in list order: Companies, then People.
            _endpoints = new List<PipelineDealsEndpoint>();

            _endpoints.Add(new PipelineDealsEndpoint()
            {
                Name = "Companies",
                ApiRequest = "api/v3/companies.json"
            });
            _endpoints.Add(new PipelineDealsEndpoint()
            {
                Name = "People",
                ApiRequest = "api/v3/people.json",
            });
        }

        protected IEnumerable<PipelineDealsEndpoint> Endpoints
        {
            get
            {
                return _endpoints;
            }
        }

        protected bool FinishedReadingEndpoint
        {
            get
            {
                return _finishedReadingEndpoint;
            }
        }

        /// <summary>
        /// Answers any info request with the endpoint names; the request text is not looked at.
        /// </summary>
        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            return Endpoints.Select(e => e.Name).ToArray();
        }


        /// <summary>
        /// Must run before each endpoint is read: it clears the buffer and flags left by the
        /// previous endpoint and restarts paging at page 1.
        /// </summary>
        protected void InitializePipelineDeals(PipelineDealsSettingsBase Settings, PipelineDealsEndpoint Endpoint)
        {


            _unprocessedData = new List<JToken>();
            _finishedReadingEndpoint = false;
            _finishedDownloading = false;
            _pageOffset = 1;
            _progress = 0;
            _settings = Settings;
            _endpoint = Endpoint;

        }

        /// <summary>
        /// Fetches pages until the buffer holds at least Portion entries or the last page has
        /// arrived, then removes up to Portion entries from the front. With Portion 50, the first
        /// call fetches a 200-entry page and returns 50, and the next three calls are served from
        /// the buffer without any request.
        /// </summary>
        protected IEnumerable<JToken> ReadNextDataFromPipelineDeals(int Portion)
        {
            // Stays -1 if this call fetches no page or the response has no readable pagination
            // total.
            int totalEntries = -1;
            while (_unprocessedData.Count < Portion && !_finishedDownloading)
            {



                var builder = new UriBuilder(_settings.ApiUrl);
                builder.Path = _endpoint.ApiRequest;
                // Query parameters already present in ApiUrl are kept, and page, per_page and
                // api_key are added or overwritten; the path is replaced by the endpoint's
                // ApiRequest.
                var qs = HttpUtility.ParseQueryString(builder.Query);
                qs["page"] = _pageOffset.ToString();
                qs["per_page"] = constApiLimit.ToString();
                qs["api_key"] = _settings.ApiKey;
                builder.Query = qs.ToString();
                List<JToken> serviceData = new List<JToken>();
                // GetLeftPart(UriPartial.Path) drops the query, so the logged address leaves out
                // page, per_page and api_key.
                fireLog(DatasourceLogLevel.Debug, $"Request json data from Uri: {builder.Uri.GetLeftPart(UriPartial.Path)}");
                var webrequest = WebRequest.Create(builder.Uri) as HttpWebRequest;
                webrequest.Accept = "application/json";


                try
                {
                    WebResponse response = webrequest.GetResponse();
                    fireLog(DatasourceLogLevel.Trace, "Response Uri: " + response.ResponseUri?.GetLeftPart(UriPartial.Path));
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        string json = streamReader.ReadToEnd();
                        fireLog(DatasourceLogLevel.Trace, $"Response from json API: {json}");
                        var content = JObject.Parse(json);
                        if (content != null)
                        {

                            var entries = content["entries"];
                            try
                            {
                                 // Any failure reading pagination.total, such as a missing node,
                                 // falls back to -1.
                                 totalEntries = int.Parse(content["pagination"]["total"].ToString());
                            }
                            catch
                            {
                                totalEntries = -1;
                            }
                            // An array is added entry by entry and a single object as one entry.
                            // Any other token type adds nothing, which then counts as a short page
                            // below.
                            switch (entries.Type)
                            {
                                case JTokenType.Array:
                                    serviceData.AddRange(entries);
                                    break;
                                case JTokenType.Object:
                                    serviceData.Add(entries);
                                    break;
                                default:
                                    fireLog(DatasourceLogLevel.Warning, "Unexpected results from API");
                                    break;
                            }
                        }
                        else
                        {
                            fireLog(DatasourceLogLevel.Information, $"No data for {_endpoint.Name} from Zoho API");
                        }

                    }
                }
                catch (WebException ex)
                {
                    fireLog(DatasourceLogLevel.Error, $"WebException: {ex.Message}");

                    var httpWebResponse = ex.Response as HttpWebResponse;
                    if (httpWebResponse != null)
                        fireLog(DatasourceLogLevel.Error, $"HTTP Status Code: {(int)httpWebResponse.StatusCode}");
                    // A protocol error, which covers HTTP error status replies, is rethrown as
                    // AuthorizationFailedException with the same message; any other status is
                    // rethrown unchanged.
                    switch (ex.Status)
                    {
                        case (WebExceptionStatus.ProtocolError):
                            throw new AuthorizationFailedException(ex.Message);

                        default:
                            throw;
                    }

                }

                // A short or empty page ends downloading. If the last page is exactly full,
                // downloading only stops after one more request returns fewer entries.
                if (serviceData.Count < constApiLimit)
                {
                    _finishedDownloading = true;
                }
                _pageOffset++;
                _progress += serviceData.Count;
                fireDatasourceEndpointProgressInfo(_progress, totalEntries);
                _unprocessedData.AddRange(serviceData);

            }
            //some leftover data or was everything downloaded?
            int unloadedCount = _unprocessedData.Count;


            int toRead = Portion;
            // Only a short read finishes the endpoint. With 30 entries left after the last page
            // and Portion 50, 30 are returned and the flag is set. If exactly 50 were left, they
            // are returned and the flag is set by the next call, which returns an empty list.
            if (unloadedCount < Portion)
            {
                toRead = unloadedCount;
                if (_finishedDownloading) _finishedReadingEndpoint = true;
            }

            var dataChunk = _unprocessedData.GetRange(0, toRead);

            _unprocessedData.RemoveRange(0, toRead);

            return dataChunk;


        }
    }
}
