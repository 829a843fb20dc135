using Xunit;

// Mono fills PrinterSettings.InstalledPrinters without a lock, so test classes that reach the
// printers at the same time race; they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
