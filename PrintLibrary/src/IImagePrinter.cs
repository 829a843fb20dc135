namespace PrintLibrary
{
    /// <summary>
    /// This interface describes a basic image printer.
    /// </summary>
    public interface IImagePrinter
    {
        /// <summary>
        /// Raised once when the print job ends.
        /// </summary>
        event PrintEndedHandler PrintEnded;

        /// <summary>
        /// Raised once when the print job begins, before pages are rendered.
        /// </summary>
        event PrintStartedHandler PrintStarted;

        /// <summary>
        /// Prints a file.
        /// </summary>
        /// <param name="fileName">The name of the image file to print</param>
        /// <param name="printerName">The printer name</param>
        /// <param name="paperSize">The paper size</param>
        /// <param name="copiesCount">The number of copies</param>
        /// <param name="border">The border attributes</param>
        /// <param name="margin">The margin</param>
        /// <param name="useRotatedImage">Whether a landscape image is turned to portrait</param>
        void PrintFile(string fileName, string printerName, string paperSize, int copiesCount, PrintBorder border, PrintMargin margin, bool useRotatedImage);
    }
}
