/*
 * Event data carrying the text of a failed send.
 */
using System;

namespace SocketLibrary
{
    public class SendErrorEventArgs : EventArgs
    {
        public SendErrorEventArgs(string message) => Message = message;

        public string Message { get; private set; }
    }
}
