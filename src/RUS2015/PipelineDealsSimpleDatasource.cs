/*
 * Turns PipelineDeals companies and people into flat phone records, one for each non-empty phone
 * field, and hands them out in portions. DatasourceInitialize reads the settings and subscribes to
 * the base's endpoint progress event, and DatasourcePrepareForRead then starts at the first
 * endpoint. DatasourceReadNextData pulls entries from the base class and converts them according
 * to the current endpoint's name. It moves the endpoint enumerator forward whenever the base
 * reports the endpoint finished. Progress is reported as the sums over finished endpoints plus the
 * current endpoint's counts.
 */
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    public class PipelineDealsSimpleDatasource : PipelineDealsDatasourceBase, IDatasource
    {
        #region "Identifiers"
        /// <summary>
        /// Field identifiers used by createDatasourceFields; their text matches the names of the
        /// record properties.
        /// </summary>
        const string constIdentifier = "Identifier";
        const string constDisplayName = "DisplayName";
        const string constPhoneNumber = "PhoneNumber";
        const string constPhoneLabel = "PhoneLabel";
        const string constPopUpUri = "PopUpUri";
        const string constType = "Type";
        #endregion
        #region private members
        private PipelineDealsSimpleSettings _settings;
        /// <summary>
        /// Walks the base Endpoints list; Current is the endpoint being read and also names the
        /// progress message.
        /// </summary>
        private IEnumerator<PipelineDealsEndpoint> _endpointEnumerator;
        /// <summary>
        /// Converted records not yet returned to the caller.
        /// </summary>
        private List<PipelineDealsSimplePhoneRecord> _data;
        private bool _endpointsDone;
        /// <summary>
        /// Latest progress and total reported by the base for the current endpoint; they keep their
        /// values until the next report.
        /// </summary>
        private int _endpointProgress;
        private int? _endpointTotalRecords;
        /// <summary>
        /// Sums for endpoints already left behind, added by initializeEndpoint when it moves on.
        /// </summary>
        private int _progress;
        private int? _totalRecords;


        #endregion
        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            // The deserialized settings are serialized back as the return value, so a default such
            // as ApiUrl shows up even when the input left it out.
            _settings = JsonConvert.DeserializeObject<PipelineDealsSimpleSettings>(JsonDatasourceSettings);
            if (string.IsNullOrEmpty(_settings.ApiKey))
            {
                throw new ArgumentException("Please provide a valid ApiKey. Go to the admin section of the PipelineDeals app to enable the api en fetch the api key");
            }

            // Routes each page's progress from the base into
            // PipelineDealsSimpleDatasource_OnEndpointProgressInfo.
            OnEndpointProgressInfo += PipelineDealsSimpleDatasource_OnEndpointProgressInfo;
            return JsonConvert.SerializeObject(_settings);

        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return createDatasourceFields();

        }

        protected override int DatasourceGetTotalRecords()
        {
            // Returns -1 instead of a count; running totals reach the caller through
            // fireProgressInfo as pages arrive.
            return -1;
        }

        protected override void DatasourcePrepareForRead()
        {
            // All counters are zeroed before initializeEndpoint, so its additions add nothing for
            // the first endpoint.
            _data = new List<PipelineDealsSimplePhoneRecord>();
            _endpointProgress = 0;
            _endpointTotalRecords = 0;
            _progress = 0;
            _totalRecords = 0;
            _endpointsDone = false;
            _endpointEnumerator = this.Endpoints.GetEnumerator();
            // The base constructor always adds two endpoints, so this first MoveNext lands on
            // Companies.
            _endpointEnumerator.MoveNext();
            initializeEndpoint(_endpointEnumerator.Current);

        }

        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            // Keeps reading until enough records are buffered or every endpoint is done. One
            // company entry can give up to five records and a person up to four, so a call may
            // buffer more than Portion.
            while (_data.Count < Portion && !_endpointsDone)
            {
                IEnumerable<JToken> entities = ReadNextDataFromPipelineDeals(Portion);

                if (entities != null)
                {
                    // The endpoint name picks which phone keys are read. A name with no case gives
                    // no records but still goes through the endpoint-finished check below.
                    switch (_endpointEnumerator.Current.Name)
                    {
                        case "Companies":
                            foreach (var Company in entities)
                            {
                                addIfValidRecord(new PipelineDealsCompanySimplePhoneRecord(Company, "fax"));
                                addIfValidRecord(new PipelineDealsCompanySimplePhoneRecord(Company, "phone1"));
                                addIfValidRecord(new PipelineDealsCompanySimplePhoneRecord(Company, "phone2"));
                                addIfValidRecord(new PipelineDealsCompanySimplePhoneRecord(Company, "phone3"));
                                addIfValidRecord(new PipelineDealsCompanySimplePhoneRecord(Company, "phone4"));

                            }
                            break;
                        case "People":

                            foreach (var Person in entities)
                            {
                                addIfValidRecord(new PipelineDealsPersonSimplePhoneRecord(Person, "fax"));
                                addIfValidRecord(new PipelineDealsPersonSimplePhoneRecord(Person, "home_phone"));
                                addIfValidRecord(new PipelineDealsPersonSimplePhoneRecord(Person, "mobile"));
                                addIfValidRecord(new PipelineDealsPersonSimplePhoneRecord(Person, "phone"));
                            }
                            break;
                        default:
                            //no data from this resource/endpoint
                            break;
                    }

                }

                // Once the base has served the last entry of this endpoint, move to the next one;
                // initializeEndpoint resets the base's paging for it.
                if (FinishedReadingEndpoint)
                {
                    if (_endpointEnumerator.MoveNext())
                    {
                        initializeEndpoint(_endpointEnumerator.Current);
                    }
                    else
                    {
                        //everything is readed
                        _endpointsDone = true;
                    }
                }

            }

            int dataCount = _data.Count;
            //total readed data count> Portions --> Portions size of data
            int toRead = Portion;
            // When all endpoints are done and no more than Portion records remain, this call
            // returns them all and sets FinishedReading; for example, 20 left with Portion 50
            // returns 20.
            if (dataCount <= Portion)
            {
                toRead = dataCount;
                if (_endpointsDone) this.FinishedReading = true;
            }

            var dataChunk = _data.GetRange(0, toRead);

            _data.RemoveRange(0, toRead);

            return dataChunk;
        }

        protected override void DatasourceFinalize()
        {
            // Drops buffered records, so another read needs DatasourcePrepareForRead to create the
            // list again.
            _data = null;
        }

        /// <summary>
        /// Skips entries whose phone field gives null or empty text.
        /// </summary>
        private void addIfValidRecord(PipelineDealsSimplePhoneRecord record)
        {
            if (!string.IsNullOrEmpty(record.PhoneNumber))
            {
                _data.Add(record);
            }
        }
        /// <summary>
        /// The base's counts are per endpoint, so adding the sums gives totals across all
        /// endpoints. If Companies ended at 300 of 300 and People reports 200 of 450, the event
        /// gets 500 and 750.
        /// </summary>
        private void PipelineDealsSimpleDatasource_OnEndpointProgressInfo(object sender, DatasourceEndpointProgressInfoEventArgs e)
        {

            _endpointProgress = e.Progress;
            _endpointTotalRecords = e.TotalRecords;
            fireProgressInfo(
                $"Reading Data from {_endpointEnumerator.Current.Name}",
                _progress + _endpointProgress,
                _totalRecords + _endpointTotalRecords);
        }

        //Class for storing the phonenr + some additional data
        #region "internal classes"
        private class PipelineDealsCompanySimplePhoneRecord : PipelineDealsSimplePhoneRecord
        {
            public PipelineDealsCompanySimplePhoneRecord(JToken Company, string PhoneKey)
                :
                base(Company, PhoneKey)
            {

                this.DisplayName = Company["name"].ToString();


                this.Type = "Company";


                // PopUpUri fills constPopupUrlBase with the path segment companies and the
                // record's Identifier.
                this.PopUpUri = string.Format(constPopupUrlBase, "companies", Identifier);
            }
        }
        private class PipelineDealsPersonSimplePhoneRecord : PipelineDealsSimplePhoneRecord
        {


            public PipelineDealsPersonSimplePhoneRecord(JToken Person, string PhoneKey)
                :
                base(Person, PhoneKey)
            {

                string firstname = Person["first_name"].ToString();
                string lastname = Person["last_name"].ToString();

                // The space goes only between two names; with both empty, DisplayName stays null.
                if (!string.IsNullOrEmpty(firstname)) DisplayName += firstname;
                if (!string.IsNullOrEmpty(lastname)) DisplayName += (DisplayName == null ? "" : " ") + lastname;

                this.Type = "Person";
                // Same pattern as companies, with the path segment people.
                this.PopUpUri = string.Format(constPopupUrlBase, "people", Identifier);
            }
        }
        private class PipelineDealsSimplePhoneRecord
        {
            readonly string identifier;

            readonly string phoneLabel;
            readonly string phoneNumber;
            /// <summary>
            /// Reads id and the value under PhoneKey and keeps the key itself as PhoneLabel, so one
            /// entity gives one record per phone key.
            /// </summary>
            public PipelineDealsSimplePhoneRecord(JToken Entity, string PhoneKey)
            {
                identifier = Entity["id"].ToString();

                phoneLabel = PhoneKey;

                phoneNumber = Entity[PhoneKey].ToString();

            }

            public string Identifier
            {
                get { return identifier; }
            }
            public string PhoneLabel
            {
                get { return phoneLabel; }
            }
            public string PhoneNumber
            {
                get { return phoneNumber; }
            }
            public string DisplayName { get; set; }
            public string Type { get; set; }
            public string PopUpUri { get; set; }
        }
        #endregion
        private const string constPopupUrlBase = "https://www.pipelinedeals.com/{0}/{1}";

        /// <summary>
        /// Returns six fields in this order. PhoneNumber gets the PhoneNumber type, PopUpUri the
        /// URL type, and each label equals its identifier.
        /// </summary>
        private IEnumerable<DatasourceField> createDatasourceFields()
        {
            List<DatasourceField> fields = new List<DatasourceField>();
            fields.Add(new DatasourceField() { Identifier = constIdentifier, FieldLabel = constIdentifier, FieldType = DatasourceFieldType.String });
            fields.Add(new DatasourceField() { Identifier = constDisplayName, FieldLabel = constDisplayName, FieldType = DatasourceFieldType.Text });
            fields.Add(new DatasourceField() { Identifier = constType, FieldLabel = constType, FieldType = DatasourceFieldType.String });
            fields.Add(new DatasourceField() { Identifier = constPhoneNumber, FieldLabel = constPhoneNumber, FieldType = DatasourceFieldType.PhoneNumber });
            fields.Add(new DatasourceField() { Identifier = constPhoneLabel, FieldLabel = constPhoneLabel, FieldType = DatasourceFieldType.String });
            fields.Add(new DatasourceField() { Identifier = constPopUpUri, FieldLabel = constPopUpUri, FieldType = DatasourceFieldType.URL });
            return fields;
        }

        /// <summary>
        /// Resets the base for the new endpoint and folds the previous endpoint's last progress and
        /// total into the running sums. _endpointProgress and _endpointTotalRecords keep their old
        /// values until the new endpoint's first page reports.
        /// </summary>
        private void initializeEndpoint(PipelineDealsEndpoint Endpoint)
        {
            fireLog(DatasourceLogLevel.Information, $"Read data from Endpoint \"{Endpoint.Name}\"");
            InitializePipelineDeals(_settings, Endpoint);
            _progress += _endpointProgress;
            _totalRecords = _totalRecords + _endpointTotalRecords;

        }
    }
}
