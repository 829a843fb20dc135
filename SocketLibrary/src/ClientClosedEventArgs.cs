/*
 * Event data naming the remote endpoint of a client that disconnected.
 */
using System;

namespace SocketLibrary
{
    public class ClientClosedEventArgs : EventArgs
    {
        public ClientClosedEventArgs(string remoteEndPoint) => RemoteEndPoint = remoteEndPoint;

        public string RemoteEndPoint { get; private set; }
    }
}
