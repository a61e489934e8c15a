/*
 * Names one API resource and the relative path its pages come from.
 */
namespace BravaLor.Datasources.PipelineDeals.RUS2015
{
    public class PipelineDealsEndpoint
    {
        public string Name { get; set; }
        public string ApiRequest { get; set; }

    }
}
