/*
 * Holds the arguments of a print-file command, filled either by Newtonsoft.Json from the JSON keys
 * named in each JsonProperty attribute or by FromPrintCommandArgs from a PrintCommandArgs plus a
 * file name. Every setter is private, so outside code can only read the values. Json.NET can still
 * use those setters because the properties carry JsonProperty.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrintFileCommandArgs
    {
        private string _EventName;
        [JsonProperty(PropertyName = "eventName")]
        public string EventName
        {
            // When "eventName" is absent or null, this returns "010". The backing field stays
            // null, so the default is applied on every read.
            get
            {
                if (_EventName == null)
                {
                    return "010";
                }

                return _EventName;
            }
            // Stores the value unchanged, so a null from JSON or from the factory leaves the "010"
            // fallback in force.
            private set
            {
                _EventName = value;
            }
        }

        [JsonProperty(PropertyName = "border")]
        public PrintBorder Border
        {
            get;
            private set;
        }

        /// <summary>
        /// When the "copies" key is absent this stays 0, and nothing here checks or clamps the
        /// count.
        /// </summary>
        [JsonProperty(PropertyName = "copies")]
        public int CopiesCount
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName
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

        /// <summary>
        /// The three flags default to false when their keys are missing from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "isPrintable")]
        public bool IsPrintable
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

        /// <summary>
        /// Copies the shared event, layout, printer and print fields. Name, ImageType and Length
        /// are dropped.
        /// </summary>
        public static PrintFileCommandArgs FromPrintCommandArgs(PrintCommandArgs printCommandArgs, string fileName)
        {
            // The object initializer can assign the private setters because it runs inside the
            // class. A null source EventName still reads back as "010".
            return new PrintFileCommandArgs()
            {
                EventName = printCommandArgs.EventName,
                Border = printCommandArgs.Border,
                CopiesCount = printCommandArgs.CopiesCount,
                FileName = fileName,
                IsPrintable = printCommandArgs.IsPrintable,
                Margin = printCommandArgs.Margin,
                PageSize = printCommandArgs.PageSize,
                PrinterName = printCommandArgs.PrinterName,
                ShowSlideshow = printCommandArgs.ShowSlideshow,
                Print = printCommandArgs.Print
            };
        }
    }
}
