/*
 * Declares a disposable source of installed printer names, page size names and printer status.
 */
using System;

namespace PrintLibrary
{
    public interface IPrinterManager : IDisposable
    {
        string[] GetInstalledNames();

        string[] GetPageSizeNames(string name);

        PrinterStatus GetStatus(string name);
    }
}
