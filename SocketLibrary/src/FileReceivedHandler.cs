/*
 * Signature for handlers of the file received event.
 */
namespace SocketLibrary
{
    public delegate void FileReceivedHandler(FileReceivedEventArgs args);
}
