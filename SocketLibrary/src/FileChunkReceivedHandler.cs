/*
 * Signature for handlers of the file chunk received event.
 */
namespace SocketLibrary
{
    public delegate void FileChunkReceivedHandler(FileChunkReceivedEventArgs args);
}
