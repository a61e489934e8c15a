namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    public class PipelineDealsSettingsBase
    {
        /// <summary>
        /// Required; the simple datasource rejects null or empty values at initialization.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Where the API is asked; the request's path and query are set per page.
        /// </summary>
        public string ApiUrl { get; set; } = "https://api.pipelinedeals.com";
    }
}
