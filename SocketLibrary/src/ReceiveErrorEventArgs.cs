/*
 * Event data carrying the text of a receive or file-writing error.
 */
using System;

namespace SocketLibrary
{
    public class ReceiveErrorEventArgs : EventArgs
    {
        public ReceiveErrorEventArgs(string message) => Message = message;

        public string Message { get; private set; }
    }
}
