/*
 * Carries the FoxPro database location and the on/off switches that choose what a conversion run
 * imports.
 */
namespace CalriRen.DataConverter
{
    public class DataConverterParameters
    {
        public string foxProDatbaseLocation { get; set; } = string.Empty;
        public bool importProfile { get; set; } = false;
        public bool importClients { get; set; } = false;
        public bool importProtocols { get; set; } = false;
        public bool isMultiUser { get; set; } = false;
    }
}
