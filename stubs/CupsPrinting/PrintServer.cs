// Stand-in for System.Printing (the Windows print spooler API, which Mono lacks): only the members
// that PrintLibrary calls. The queues are this machine's CUPS printers.
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace System.Printing
{
    public enum PrintSystemDesiredAccess
    {
        EnumerateServer
    }

    /// <summary>
    /// The local print server: its queues are the printers that CUPS lists.
    /// </summary>
    public class PrintServer : IDisposable
    {
        private const string ErrorPrinterName = "The printer name \"{0}\" is invalid.";

        /// <summary>
        /// Mono fills its list of installed printers without a lock on first use.
        /// </summary>
        private static readonly object InstalledPrintersLock = new object();

        public PrintServer(PrintSystemDesiredAccess desiredAccess)
        {
        }

        public IEnumerable<PrintQueue> GetPrintQueues()
        {
            return InstalledPrinters().Select(name => new PrintQueue(name)).ToList();
        }

        /// <summary>
        /// Throws when no installed printer has this name.
        /// </summary>
        public PrintQueue GetPrintQueue(string printQueueName)
        {
            if (!InstalledPrinters().Contains(printQueueName))
            {
                throw new ArgumentException(string.Format(ErrorPrinterName, printQueueName));
            }

            return new PrintQueue(printQueueName);
        }

        public void Dispose()
        {
        }

        private static string[] InstalledPrinters()
        {
            lock (InstalledPrintersLock)
            {
                return PrinterSettings.InstalledPrinters.Cast<string>().ToArray();
            }
        }
    }
}
