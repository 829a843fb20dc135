/*
 * Answers questions about the printers installed on the local machine: their names, the paper
 * sizes each one offers, and the status of a single printer. Names and status come from a
 * PrintServer that the constructor opens and Dispose releases. Paper sizes are read through a
 * temporary System.Drawing PrintDocument instead. Each query locks the instance, so only one runs
 * at a time on a given manager, and any failure is rethrown as PrinterException.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;

namespace PrintLibrary
{
    /// <summary>
    /// 提供有关打印机的功能的类。
    /// </summary>
    public class PrinterManager : IPrinterManager, IDisposable
    {
        /// <summary>
        /// Set by the constructor and released and nulled by Dispose(true).
        /// </summary>
        private PrintServer printServer;

        public PrinterManager()
        {
            try
            {
                // Asks only for the right to list the local print server's queues, which is all
                // the queries need; the constructor fails with PrinterException when it is refused.
                printServer = new PrintServer(PrintSystemDesiredAccess.EnumerateServer);
            }
            catch (Exception e)
            {
                throw PrinterException.FromException(e);
            }
        }

        /// <summary>
        /// Passes false, so the finalizer releases nothing itself; only an explicit Dispose frees
        /// the PrintServer.
        /// </summary>
        ~PrinterManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The resources are already released, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Synchronized locks on this instance, which serialises the three query methods against
        /// each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string[] GetInstalledNames()
        {
            try
            {
                return printServer
                    .GetPrintQueues()
                    .Select(queue => queue.FullName)
                    .ToArray();
            }
            catch (Exception e)
            {
                throw PrinterException.FromException(e);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public string[] GetPageSizeNames(string name)
        {
            try
            {
                // The PrintDocument only lives for this call and is disposed before the array is
                // returned.
                using (PrintDocument printDocument = new PrintDocument())
                {
                    printDocument.PrinterSettings.PrinterName = name;

                    return printDocument.PrinterSettings.PaperSizes
                        .Cast<PaperSize>()
                        .Select(paperSize => paperSize.PaperName)
                        .ToArray();
                }
            }
            catch (Exception e)
            {
                throw PrinterException.FromException(e);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public PrinterStatus GetStatus(string name)
        {
            try
            {
                using (PrintQueue printQueue = printServer.GetPrintQueue(name))
                {
                    // Refresh loads the queue's current properties before they are turned into a
                    // PrinterStatus.
                    printQueue.Refresh();

                    return PrinterStatus.FromPrintQueue(printQueue);
                }
            }
            catch (Exception e)
            {
                throw PrinterException.FromException(e);
            }
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (printServer != null)
                {
                    printServer.Dispose();
                    // Nulling the field makes a second Dispose call skip this block.
                    printServer = null;
                }
            }
        }

    }
}
