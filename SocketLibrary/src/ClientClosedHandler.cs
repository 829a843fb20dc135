/*
 * Signature for handlers of the client closed event.
 */
namespace SocketLibrary
{
    public delegate void ClientClosedHandler(ClientClosedEventArgs args);
}
