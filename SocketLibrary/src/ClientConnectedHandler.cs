/*
 * Signature for handlers of the client connected event.
 */
namespace SocketLibrary
{
    public delegate void ClientConnectedHandler(ClientConnectedEventArgs args);
}
