// Stand-in for the host framework's field and log types, which cannot be had here.
namespace BravaLor.Datasources.RUS2015.Support
{
    public class DatasourceField
    {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public DatasourceFieldType FieldType { get; set; }
    }

    public enum DatasourceFieldType
    {
        String,
        Text,
        PhoneNumber,
        URL
    }

    public enum DatasourceLogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error
    }
}
