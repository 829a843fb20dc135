/*
 * Lists installed printers from PrinterManager and picks the default one, the entry ending with an
 * asterisk, removing that marker from the list.
 */
using System;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrinterNamesCommand : Command
    {
        public const string Name = "PRINTER_NAMES";

        private readonly PrinterNamesCommandArgs args;

        public PrinterNamesCommand(PrinterNamesCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            PrinterManager printerManager = new PrinterManager();

            string[] names = printerManager.GetInstalledNames();
            // The first name is the fallback default when no entry is marked. An empty list throws
            // here, which becomes an error response.
            string defaultPrinterName = names[0];

            for (int i = 0; i < names.Length; ++i)
            {
                // Example: {"A", "B*"} becomes {"A", "B"} with default "B". If several names are
                // marked, the last one wins.
                if (names[i].EndsWith("*"))
                {
                   // Rewrites the array entry in place, so the returned Names never carry the
                   // marker.
                   names[i] = names[i].Substring(0, names[i].Length - 1);

                   defaultPrinterName = names[i];
                }
            }

            return new PrinterNamesCommandResponseData()
            {
                Names = names,
                DefaultPrinter = defaultPrinterName
            };
        }
    }
}
