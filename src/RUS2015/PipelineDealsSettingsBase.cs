namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    public class PipelineDealsSettingsBase
    {
        /// <summary>
        /// Required; the simple datasource rejects null or empty values at initialization.
        /// </summary>
        public string ApiKey { get; set; }
    }
}
