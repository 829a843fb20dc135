/*
 * Event data carrying the text of one received message.
 */
using System;

namespace SocketLibrary
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message) => Message = message;

        public string Message { get; private set; }
    }
}
