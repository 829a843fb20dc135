/*
 * Signature for handlers of the connect error event.
 */
namespace SocketLibrary
{
    public delegate void ConnectErrorHandler(ConnectErrorEventArgs args);
}
