/*
 * Takes a read-only snapshot of a System.Printing PrintQueue: FromPrintQueue copies its status
 * flags, settings flags and full name into a new PrinterStatus, and since every setter is private
 * the values do not change after creation. Each property carries the same name as the PrintQueue
 * property it comes from, and none is computed from another. The values are those the queue object
 * holds at the moment of the call.
 */
using System.Printing;

namespace PrintLibrary
{
    /// <summary>
    /// No constructor is declared, so new PrinterStatus() is also allowed and leaves every flag
    /// false and FullName null.
    /// </summary>
    public class PrinterStatus
    {
        /// <summary>
        /// HasPaperProblem, IsOutOfPaper and IsPaperJammed are each copied from their own queue
        /// flag, so none of them implies the others here.
        /// </summary>
        public bool HasPaperProblem { get; private set; }

        /// <summary>
        /// HasToner and IsTonerLow are copied from separate queue properties and are not reconciled
        /// with each other.
        /// </summary>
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

        /// <summary>
        /// IsPaused, IsPrinting, IsBusy and the other state flags are passed through as reported;
        /// nothing here keeps them mutually exclusive.
        /// </summary>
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

        /// <summary>
        /// Read directly from the queue, not worked out from the door, paper or jam flags above.
        /// </summary>
        public bool NeedUserIntervention { get; private set; }

        public bool PagePunt { get; private set; }

        public bool PrintingIsCancelled { get; private set; }

        public bool ScheduleCompletedJobsFirst { get; private set; }

        /// <summary>
        /// The only non-boolean member; it names the queue the flags belong to, so a snapshot can
        /// be matched back to its printer.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// Reads each listed property of printQueue once; a null argument throws
        /// NullReferenceException on the first read, so no snapshot is returned.
        /// </summary>
        public static PrinterStatus FromPrintQueue(PrintQueue printQueue)
        {
            // The private setters are usable in this initializer because the factory sits inside
            // the class.
            return new PrinterStatus
            {
                HasPaperProblem = printQueue.HasPaperProblem,
                HasToner = printQueue.HasToner,
                InPartialTrust = printQueue.InPartialTrust,
                IsBidiEnabled = printQueue.IsBidiEnabled,
                IsBusy = printQueue.IsBusy,
                IsDevQueryEnabled = printQueue.IsDevQueryEnabled,
                IsDirect = printQueue.IsDirect,
                IsDoorOpened = printQueue.IsDoorOpened,
                IsHidden = printQueue.IsHidden,
                IsInError = printQueue.IsInError,
                IsInitializing = printQueue.IsInitializing,
                IsIOActive = printQueue.IsIOActive,
                IsManualFeedRequired = printQueue.IsManualFeedRequired,
                IsNotAvailable = printQueue.IsNotAvailable,
                IsOffline = printQueue.IsOffline,
                IsOutOfMemory = printQueue.IsOutOfMemory,
                IsOutOfPaper = printQueue.IsOutOfPaper,
                IsOutputBinFull = printQueue.IsOutputBinFull,
                IsPaperJammed = printQueue.IsPaperJammed,
                IsPaused = printQueue.IsPaused,
                IsPendingDeletion = printQueue.IsPendingDeletion,
                IsPowerSaveOn = printQueue.IsPowerSaveOn,
                IsPrinting = printQueue.IsPrinting,
                IsProcessing = printQueue.IsProcessing,
                IsPublished = printQueue.IsPublished,
                IsQueued = printQueue.IsQueued,
                IsRawOnlyEnabled = printQueue.IsRawOnlyEnabled,
                IsServerUnknown = printQueue.IsServerUnknown,
                IsShared = printQueue.IsShared,
                IsTonerLow = printQueue.IsTonerLow,
                IsWaiting = printQueue.IsWaiting,
                IsWarmingUp = printQueue.IsWarmingUp,
                IsXpsDevice = printQueue.IsXpsDevice,
                KeepPrintedJobs = printQueue.KeepPrintedJobs,
                NeedUserIntervention = printQueue.NeedUserIntervention,
                PagePunt = printQueue.PagePunt,
                PrintingIsCancelled = printQueue.PrintingIsCancelled,
                ScheduleCompletedJobsFirst = printQueue.ScheduleCompletedJobsFirst,
                FullName = printQueue.FullName
            };
        }
    }
}
