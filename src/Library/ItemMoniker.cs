using Newtonsoft.Json;

namespace PriraTor.Connectors.Google.Drive.Library
{
    /// <summary>
    /// Names a Google Drive item by id and name; settings and fields keep it as JSON.
    /// </summary>
    public class ItemMoniker
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ItemMoniker Deserialise(string text)
        {
            return JsonConvert.DeserializeObject<ItemMoniker>(text);
        }

        public static ItemMoniker DeserialiseOrNull(string text)
        {
            try
            {
                return Deserialise(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
