/*
 * Signature for handlers of the send error event.
 */
namespace SocketLibrary
{
    public delegate void SendErrorHandler(SendErrorEventArgs args);
}
