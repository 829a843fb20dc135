/*
 * Carries no data; ImagePrinter raises it through PrintStarted when BeginPrint fires.
 */
namespace PrintLibrary
{
    public class PrintStartedEventArgs : System.EventArgs
    {
    }
}
