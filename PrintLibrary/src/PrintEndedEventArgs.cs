/*
 * Carries no data; ImagePrinter raises it through PrintEnded when EndPrint fires.
 */
namespace PrintLibrary
{
    public class PrintEndedEventArgs : System.EventArgs
    {
    }
}
