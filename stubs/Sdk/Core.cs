// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.Core): only what the connector uses.
namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Error,
        Flow,
        Debug,
        Trace
    }
}
