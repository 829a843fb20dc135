/*
 * Holds the printerName value parsed from a PRINTER_STATUS argument.
 */
using Newtonsoft.Json;

namespace CommandLibrary
{
    public class PrinterStatusCommandArgs
    {
        [JsonProperty(PropertyName = "printerName")]
        public string PrinterName
        {
            get;
            set;
        }
    }
}
