/*
 * Holds the printerName value parsed from a PRINTER_PAGE_SIZES argument.
 */
using Newtonsoft.Json;

namespace CommandLibrary
{
    public class PrinterPageSizesCommandArgs
    {
        [JsonProperty(PropertyName = "printerName")]
        public string PrinterName
        {
            get;
            set;
        }
    }
}
