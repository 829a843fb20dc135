/*
 * Maps the JSON argument of a PRINT message onto read-only properties. Json.NET fills the private
 * setters through the JsonProperty names. Some of those names differ from the property names, such
 * as copies for CopiesCount and margins for Margin. Keys missing from the JSON leave defaults:
 * null for strings and objects, 0 for numbers, false for flags.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrintCommandArgs
    {
        [JsonProperty(PropertyName = "eventName")]
        public string EventName
        {
            get;
            private set;
        }

        /// <summary>
        /// PrintBorder and PrintMargin come from PrintLibrary and are read from nested JSON
        /// objects.
        /// </summary>
        [JsonProperty(PropertyName = "border")]
        public PrintBorder Border
        {
            get;
            private set;
        }

        /// <summary>
        /// A JSON value that cannot convert to int makes deserialization fail, which ParseArgument
        /// reports as a CommandException.
        /// </summary>
        [JsonProperty(PropertyName = "copies")]
        public int CopiesCount
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "imageType")]
        public string ImageType
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "isPrintable")]
        public bool IsPrintable
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "length")]
        public int Length
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "margins")]
        public PrintMargin Margin
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "pageSize")]
        public string PageSize
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "printerName")]
        public string PrinterName
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "showSlideshow")]
        public bool ShowSlideshow
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "print")]
        public bool Print
        {
            get;
            private set;
        }
    }
}
