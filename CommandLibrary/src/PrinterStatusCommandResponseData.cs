/*
 * Serialized under data.status, separate from the response's own top-level status field.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrinterStatusCommandResponseData : CommandResponseData
    {
        [JsonProperty(PropertyName = "status")]
        public PrinterStatus PrinterStatus
        {
            get;
            set;
        }
    }
}
