/*
 * Payload listing page size names under the JSON key sizes.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrinterPageSizesCommandResponseData : CommandResponseData
    {
        [JsonProperty(PropertyName = "sizes")]
        public string[] Sizes
        {
            get;
            set;
        }
    }
}
