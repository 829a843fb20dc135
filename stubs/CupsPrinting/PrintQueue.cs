// Stand-in for System.Printing.PrintQueue: the state of one CUPS printer, read from libcups.
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Printing
{
    /// <summary>
    /// Each flag is set by Refresh where CUPS reports that condition, and stays false where CUPS has
    /// no such notion.
    /// </summary>
    public class PrintQueue : IDisposable
    {
        private const string Cups = "libcups.so.2";
        private const int StateProcessing = 4;
        private const int StateStopped = 5;

        /// <summary>
        /// Takes only the queue's name, unlike System.Printing, whose public constructors also take
        /// the PrintServer; here every status flag stays false until Refresh is called.
        /// </summary>
        internal PrintQueue(string name)
        {
            this.FullName = name;
        }

        public string FullName { get; private set; }

        /// <summary>
        /// Flags that Refresh never sets, such as IsXpsDevice, IsHidden or IsWarmingUp, always read
        /// false here, whereas System.Printing reads each of them from the Windows spooler.
        /// </summary>
        public bool HasPaperProblem { get; private set; }
        public bool HasToner { get; private set; }
        public bool InPartialTrust { get; private set; }
        public bool IsBidiEnabled { get; private set; }
        public bool IsBusy { get; private set; }
        public bool IsDevQueryEnabled { get; private set; }
        public bool IsDirect { get; private set; }
        public bool IsDoorOpened { get; private set; }
        public bool IsHidden { get; private set; }
        public bool IsInError { get; private set; }
        public bool IsInitializing { get; private set; }
        public bool IsIOActive { get; private set; }
        public bool IsManualFeedRequired { get; private set; }
        public bool IsNotAvailable { get; private set; }
        public bool IsOffline { get; private set; }
        public bool IsOutOfMemory { get; private set; }
        public bool IsOutOfPaper { get; private set; }
        public bool IsOutputBinFull { get; private set; }
        public bool IsPaperJammed { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsPendingDeletion { get; private set; }
        public bool IsPowerSaveOn { get; private set; }
        public bool IsPrinting { get; private set; }
        public bool IsProcessing { get; private set; }
        public bool IsPublished { get; private set; }
        public bool IsQueued { get; private set; }
        public bool IsRawOnlyEnabled { get; private set; }
        public bool IsServerUnknown { get; private set; }
        public bool IsShared { get; private set; }
        public bool IsTonerLow { get; private set; }
        public bool IsWaiting { get; private set; }
        public bool IsWarmingUp { get; private set; }
        public bool IsXpsDevice { get; private set; }
        public bool KeepPrintedJobs { get; private set; }
        public bool NeedUserIntervention { get; private set; }
        public bool PagePunt { get; private set; }
        public bool PrintingIsCancelled { get; private set; }
        public bool ScheduleCompletedJobsFirst { get; private set; }

        /// <summary>
        /// Reads printer-state, printer-state-reasons and printer-is-shared of this printer from
        /// CUPS. A reason's severity suffix (-error, -warning, -report) is dropped before matching.
        /// </summary>
        public void Refresh()
        {
            IntPtr dests;
            int count = cupsGetDests(out dests);
            try
            {
                IntPtr destPointer = cupsGetDest(this.FullName, null, count, dests);
                if (destPointer == IntPtr.Zero)
                {
                    throw new InvalidOperationException($"The printer \"{this.FullName}\" is not known to CUPS.");
                }
                CupsDest dest = Marshal.PtrToStructure<CupsDest>(destPointer);
                Func<string, string> option = name => Marshal.PtrToStringAnsi(cupsGetOption(name, dest.NumOptions, dest.Options)) ?? string.Empty;

                int state;
                int.TryParse(option("printer-state"), out state);
                string[] reasonsWithSeverity = option("printer-state-reasons").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] reasons = reasonsWithSeverity
                    .Select(reason => reason.Trim())
                    .Select(reason => reason.EndsWith("-error") || reason.EndsWith("-warning") || reason.EndsWith("-report") ? reason.Substring(0, reason.LastIndexOf('-')) : reason)
                    .ToArray();

                this.IsPrinting = state == StateProcessing;
                this.IsProcessing = state == StateProcessing;
                this.IsPaused = state == StateStopped || reasons.Contains("paused");
                this.IsOffline = reasons.Contains("offline");
                this.IsOutOfPaper = reasons.Contains("media-empty") || reasons.Contains("media-needed");
                this.IsPaperJammed = reasons.Contains("media-jam");
                this.HasPaperProblem = reasons.Any(reason => reason.StartsWith("media-"));
                this.IsTonerLow = reasons.Contains("toner-low");
                this.HasToner = !reasons.Contains("toner-empty");
                this.IsDoorOpened = reasons.Contains("door-open") || reasons.Contains("cover-open");
                this.IsOutputBinFull = reasons.Contains("output-area-full");
                this.IsInError = reasonsWithSeverity.Any(reason => reason.Trim().EndsWith("-error"));
                this.IsShared = option("printer-is-shared") == "true";
            }
            finally
            {
                cupsFreeDests(count, dests);
            }
        }

        /// <summary>
        /// Releases nothing, unlike System.Printing, whose Dispose frees the queue's spooler
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }

        #region libcups
        [StructLayout(LayoutKind.Sequential)]
        private struct CupsDest
        {
            public IntPtr Name;
            public IntPtr Instance;
            public int IsDefault;
            public int NumOptions;
            public IntPtr Options;
        }

        [DllImport(Cups)]
        private static extern int cupsGetDests(out IntPtr dests);

        [DllImport(Cups)]
        private static extern IntPtr cupsGetDest(string name, string instance, int numDests, IntPtr dests);

        [DllImport(Cups)]
        private static extern IntPtr cupsGetOption(string name, int numOptions, IntPtr options);

        [DllImport(Cups)]
        private static extern void cupsFreeDests(int numDests, IntPtr dests);
        #endregion
    }
}
