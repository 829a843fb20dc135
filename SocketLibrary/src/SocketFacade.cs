/*
 * Wraps a SimpleTCP server so callers can start and stop it, broadcast text and receive either
 * text messages or a file, with results reported through events. Incoming data is routed by shared
 * state: while receiveFileLengthTotal is zero, each packet is raised as a message; once
 * ReceiveFile arms a transfer, packets are appended to the named file until the expected length is
 * reached. StartServer must succeed before sending or receiving. Start and stop failures are
 * thrown as SocketException, while send and receive failures are raised as error events instead.
 */
using System;
using System.IO;
using System.Net.Sockets;
using SimpleTCP;

namespace SocketLibrary
{
    public class SocketFacade : ISocketFacade
    {
        private const string ErrorServerNotStarted = "The server is not started.";
        private const string ErrorServerStarted = "The server is already started.";

        /// <summary>
        /// Each event starts with an empty handler, so the raise sites below invoke them directly
        /// without a null check.
        /// </summary>
        public event ClientClosedHandler ClientClosed = (e) => { /* do nothing by default */ };
        public event ClientConnectedHandler ClientConnected = (e) => { /* do nothing by default */ };
        public event ConnectErrorHandler ConnectError = (e) => { /* do nothing by default */ };
        public event FileReceivedHandler FileReceived = (e) => { /* do nothing by default */ };
        public event FileChunkReceivedHandler FileChunkReceived = (e) => { /* do nothing by default */ };
        public event MessageReceivedHandler MessageReceived = (e) => { /* do nothing by default */ };
        public event ReceiveErrorHandler ReceiveError = (e) => { /* do nothing by default */ };
        public event SendErrorHandler SendError = (e) => { /* do nothing by default */ };

        /// <summary>
        /// Null means stopped; every public operation checks this field first.
        /// </summary>
        private SimpleTcpServer socketServer = null;
        private int port = 0;
        /// <summary>
        /// Transfer state shared by ReceiveFile and SocketServer_DataReceived; a total of zero
        /// selects text mode, and any other value selects file mode.
        /// </summary>
        private string receiveLocalFileName = null;
        private int receiveFileLengthReceived = 0;
        private int receiveFileLengthTotal = 0;

        ~SocketFacade() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Arms file mode by recording the target file and expected length, then creates or
        /// truncates the file so later chunks append to an empty file. A length of zero or less
        /// leaves the state untouched and raises nothing.
        /// </summary>
        public void ReceiveFile(string localFileName, int fileLength)
        {
            if (socketServer != null)
            {
                if (fileLength > 0)
                {
                    try
                    {
                        receiveLocalFileName = localFileName;
                        receiveFileLengthReceived = 0;
                        receiveFileLengthTotal = fileLength;

                        using (var fileStream = new FileStream(receiveLocalFileName, FileMode.Create, FileAccess.Write))
                        {
                            fileStream.Flush();
                            fileStream.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // Disarming on failure sends incoming data back to being raised as
                        // messages.
                        receiveLocalFileName = null;
                        receiveFileLengthReceived = 0;
                        receiveFileLengthTotal = 0;

                        ReceiveError(new ReceiveErrorEventArgs(e.Message));
                    }
                }
            }
            else
            {
                ReceiveError(new ReceiveErrorEventArgs(ErrorServerNotStarted));
            }
        }

        public void SendMessage(string message)
        {
            if (socketServer != null)
            {
                // Null or empty text is skipped silently, with no error event.
                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        socketServer.Broadcast(message);
                    }
                    catch (Exception e)
                    {
                        SendError(new SendErrorEventArgs(e.Message));
                    }
                }
            }
            else
            {
                SendError(new SendErrorEventArgs(ErrorServerNotStarted));
            }
        }

        private void StartServer() => StartServer(port);

        public void StartServer(int port)
        {
            this.port = port;

            if (socketServer == null)
            {
                try
                {
                    // Handlers are attached before Start so no connection or data event can arrive
                    // before they are subscribed.
                    socketServer = new SimpleTcpServer();
                    socketServer.ClientConnected += SocketServer_ClientConnected;
                    socketServer.ClientDisconnected += SocketServer_ClientDisconnected;
                    socketServer.DataReceived += SocketServer_DataReceived;
                    socketServer.Start(this.port, true);
                }
                catch (Exception e)
                {
                    // A server that did not start counts as stopped.
                    socketServer = null;
                    // Inside namespace SocketLibrary this name resolves to the library's own
                    // SocketException, not the System.Net.Sockets type.
                    throw SocketException.FromException(e);
                }
            }
            else
            {
                throw new SocketException(ErrorServerStarted);
            }
        }

        public void StopServer()
        {
            if (socketServer != null)
            {
                // The finally clears the field even when Stop throws, so a failed stop still
                // leaves the facade stopped and StartServer can run again.
                try
                {
                    try
                    {
                        socketServer.Stop();
                    }
                    catch (Exception e)
                    {
                        throw SocketException.FromException(e);
                    }
                }
                finally
                {
                    socketServer = null;
                }
            }
            else
            {
                throw new SocketException(ErrorServerNotStarted);
            }
        }

        /// <summary>
        /// Stops the server like StopServer but ignores any failure, so disposing never throws;
        /// once the field is null, further calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (socketServer != null)
            {
                try
                {
                    socketServer.Stop();
                }
                catch (Exception)
                {
                    // swallow out this exception in disposing
                }
                finally
                {
                    socketServer = null;
                }
            }
        }

        /// <summary>
        /// Runs for each packet the server delivers; the mode is chosen per packet from
        /// receiveFileLengthTotal, so text and file data are never both handled for one packet.
        /// </summary>
        private void SocketServer_DataReceived(object sender, Message e)
        {
            if (receiveFileLengthTotal == 0)
            {
                var message = e.MessageString;

                MessageReceived(new MessageReceivedEventArgs(message));
            }
            else
            {
                var bytes = e.Data;

                try
                {
                    // The file is reopened in append mode for each chunk and closed again, so it
                    // is not held open between packets.
                    using (var fileStream = new FileStream(receiveLocalFileName, FileMode.Append, FileAccess.Write))
                    {
                        fileStream.Seek(fileStream.Length, SeekOrigin.Begin);
                        fileStream.Write(bytes, 0, bytes.Length);
                        fileStream.Flush();
                        fileStream.Close();
                    }
                    receiveFileLengthReceived += bytes.Length;
                    FileChunkReceived(new FileChunkReceivedEventArgs(bytes.Length, receiveFileLengthReceived, receiveFileLengthTotal));

                    // The whole chunk is written and counted before this check, so the last chunk
                    // can overshoot: with a total of 1000 and chunks of 600 and 600, the file gets
                    // 1200 bytes and FileReceived reports 1200.
                    if (receiveFileLengthReceived >= receiveFileLengthTotal)
                    {
                        // The values are copied before the reset so the event still gets them, and
                        // the reset happens before raising so a handler that calls ReceiveFile
                        // keeps its new transfer state.
                        var receivedFileName = receiveLocalFileName;
                        var receivedFileLength = receiveFileLengthReceived;

                        receiveLocalFileName = null;
                        receiveFileLengthReceived = 0;
                        receiveFileLengthTotal = 0;

                        FileReceived(new FileReceivedEventArgs(receivedFileName, receivedFileLength));
                    }
                }
                catch (Exception exception)
                {
                    // Any write failure abandons the transfer and returns to text mode.
                    receiveLocalFileName = null;
                    receiveFileLengthReceived = 0;
                    receiveFileLengthTotal = 0;

                    ReceiveError(new ReceiveErrorEventArgs(exception.Message));
                }
            }
        }

        /// <summary>
        /// Raised for each client that disconnects from the server.
        /// </summary>
        private void SocketServer_ClientDisconnected(object sender, TcpClient e) => ClientClosed(new ClientClosedEventArgs(""));

        /// <summary>
        /// Raised for each client that connects to the server.
        /// </summary>
        private void SocketServer_ClientConnected(object sender, TcpClient e) => ClientConnected(new ClientConnectedEventArgs(""));
    }
}
