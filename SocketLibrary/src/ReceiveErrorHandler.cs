/*
 * Signature for handlers of the receive error event.
 */
namespace SocketLibrary
{
    public delegate void ReceiveErrorHandler(ReceiveErrorEventArgs args);
}
