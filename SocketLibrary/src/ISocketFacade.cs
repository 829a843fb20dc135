/*
 * Contract for a socket endpoint that runs a server on a port, broadcasts text, can switch to
 * receiving a file of known length, and reports connections, data and errors through events;
 * disposing releases the server.
 */
using System;

namespace SocketLibrary
{
    public interface ISocketFacade : IDisposable
    {
        event ClientClosedHandler ClientClosed;

        event ClientConnectedHandler ClientConnected;

        event ConnectErrorHandler ConnectError;

        event FileReceivedHandler FileReceived;

        event FileChunkReceivedHandler FileChunkReceived;

        event MessageReceivedHandler MessageReceived;

        event ReceiveErrorHandler ReceiveError;

        event SendErrorHandler SendError;

        void ReceiveFile(string localFileName, int fileLength);

        void SendMessage(string message);

        void StartServer(int port);

        void StopServer();
    }
}
