using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    /// <summary>
    /// Payload with the cleaned printer names under names.
    /// </summary>
    public class PrinterNamesCommandResponseData : CommandResponseData
    {
        [JsonProperty(PropertyName = "names")]
        public string[] Names
        {
            get;
            set;
        }

        /// <summary>
        /// The chosen default printer; it is the first name when none was marked.
        /// </summary>
        [JsonProperty(PropertyName = "defaultPrinter")]
        public string DefaultPrinter
        {
            get;
            set;
        }
    }
}
