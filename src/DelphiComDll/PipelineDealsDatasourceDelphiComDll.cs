/*
 * Exposes the PipelineDeals datasource to COM under the ProgId and GUID shown, by handing a new
 * PipelineDealsSimpleDatasource to the shared COM conversion base.
 */
using BravaLor.Datasources.DelphiComDll;
using BravaLor.Datasources.DelphiComDll.Interface;
using System;
using System.Runtime.InteropServices;

namespace BravaLor.Datasources.PipelineDeals.DelphiComDll
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDatasourceDelphiComDllEvents))]
    [Guid("2587171A-AC0D-4B27-9BEC-0E158771BC0B")]
    [ProgId("PipelineDeals")]

    public class PipelineDealsDatasourceDelphiComDll : ConvertIDatasourceToDelphiComDll
    {
        /// <summary>
        /// Each COM instance builds its own datasource, so instances share no reading state.
        /// </summary>
        public PipelineDealsDatasourceDelphiComDll()
            :
            base(new BravaLor.Datasources.PipelineDeals.RUS2015.PipelineDealsSimpleDatasource())
        {

        }
    }
}
