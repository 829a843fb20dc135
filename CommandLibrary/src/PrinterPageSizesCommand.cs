/*
 * Asks PrinterManager for the page size names of the printer named in the arguments and returns
 * them as sizes.
 */
using PrintLibrary;

namespace CommandLibrary
{
    public class PrinterPageSizesCommand : Command
    {
        public const string Name = "PRINTER_PAGE_SIZES";

        private readonly PrinterPageSizesCommandArgs args;

        public PrinterPageSizesCommand(PrinterPageSizesCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            PrinterManager printerManager = new PrinterManager();

            return new PrinterPageSizesCommandResponseData()
            {
                Sizes = printerManager.GetPageSizeNames(args.PrinterName)
            };
        }
    }
}
