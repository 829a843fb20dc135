/*
 * Signature for handlers of the message received event.
 */
namespace SocketLibrary
{
    public delegate void MessageReceivedHandler(MessageReceivedEventArgs args);
}
