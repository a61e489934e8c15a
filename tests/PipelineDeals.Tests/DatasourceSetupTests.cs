using BravaLor.Datasources.PipelineDeals.RUS2015;
using BravaLor.Datasources.RUS2015.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace BravaLor.Datasources.PipelineDeals.Tests
{
    public class DatasourceSetupTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each fact, so every fact starts with
        /// a fresh datasource.
        /// </summary>
        private readonly IDatasource _datasource = new PipelineDealsSimpleDatasource();

        [Fact]
        public void Initialize_refuses_a_missing_or_empty_key_and_returns_good_settings_as_json()
        {
            Assert.Throws<ArgumentException>(() => _datasource.Initialize("{}", true));
            Assert.Throws<ArgumentException>(() => _datasource.Initialize("{\"ApiKey\":\"\"}", true));

            var settings = JObject.Parse(_datasource.Initialize("{\"ApiKey\":\"key\"}", true));

            Assert.Equal("key", (string)settings["ApiKey"]);
        }

        [Fact]
        public void AutoCreateFields_gives_the_six_record_fields_with_their_types()
        {
            var fields = _datasource.AutoCreateFields().Select(f => $"{f.Identifier}:{f.FieldLabel}:{f.FieldType}");

            Assert.Equal(new[]
            {
                "Identifier:Identifier:String", "DisplayName:DisplayName:Text", "Type:Type:String",
                "PhoneNumber:PhoneNumber:PhoneNumber", "PhoneLabel:PhoneLabel:String", "PopUpUri:PopUpUri:URL"
            }, fields);
        }

        [Fact]
        public void GetInfo_names_the_endpoints_companies_first()
        {
            Assert.Equal(new[] { "Companies", "People" }, _datasource.GetInfo("{}"));
        }
    }
}
