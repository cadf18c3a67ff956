// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.Extensions): only what the connector uses.
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SdkExtensions
    {
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> values) where T : class
        {
            return values.Where(value => value != null);
        }

        /// <summary>
        /// The setting's value as a number, or default_value when it is missing or not a number.
        /// </summary>
        public static int ValueAsInt32(this ISetting setting, int default_value)
        {
            return int.TryParse(setting?.Value, out var value) ? value : default_value;
        }
    }
}
