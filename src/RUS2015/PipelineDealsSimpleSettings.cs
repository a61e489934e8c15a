namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    /// <summary>
    /// Holds only the API key and URL inherited from the base settings.
    /// </summary>
    public class PipelineDealsSimpleSettings : PipelineDealsSettingsBase
    {
    }
}
