/*
 * Event data carrying the text of a connection error.
 */
using System;

namespace SocketLibrary
{
    public class ConnectErrorEventArgs : EventArgs
    {
        public ConnectErrorEventArgs(string message) => Message = message;

        public string Message { get; private set; }
    }
}
