/*
 * Looks up the status of the named printer through PrinterManager and returns it as the response
 * payload.
 */
using PrintLibrary;

namespace CommandLibrary
{
    public class PrinterStatusCommand : Command
    {
        public const string Name = "PRINTER_STATUS";

        private readonly PrinterStatusCommandArgs args;

        public PrinterStatusCommand(PrinterStatusCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            PrinterManager printerManager = new PrinterManager();

            return new PrinterStatusCommandResponseData()
            {
                PrinterStatus = printerManager.GetStatus(args.PrinterName)
            };
        }
    }
}
