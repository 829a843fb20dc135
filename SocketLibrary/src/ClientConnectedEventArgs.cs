/*
 * Event data naming the remote endpoint of a newly connected client.
 */
using System;

namespace SocketLibrary
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public ClientConnectedEventArgs(string remoteEndPoint) => RemoteEndPoint = remoteEndPoint;

        public string RemoteEndPoint { get; private set; }
    }
}
