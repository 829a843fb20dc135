/*
 * Drives SocketFacade's TCP server from a loopback client. Text sent by the client raises
 * MessageReceived, ReceiveFile sends the next given number of bytes into a file, and SendMessage
 * writes back to the client. Calls made in the wrong state fail either by throwing SocketException
 * or through the SendError and ReceiveError events.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SocketLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SocketFacade with a TCP client on 127.0.0.1, as a phone drives it over WiFi.
    /// </summary>
    public class SocketTests
    {
        static SocketTests()
        {
            // Set in the static constructor so that it is in place before any SocketFacade in this
            // class is created.
            Environment.SetEnvironmentVariable("SIMPLETCP_LISTEN_ADDRESS", "127.0.0.1");
        }

        /// <summary>
        /// Binds to port 0 so the OS picks a free port, reads that port number, then releases it
        /// for the server.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about 10 seconds, until a value set by an event handler
        /// is non-null, then returns it, which may still be null.
        /// </summary>
        private static T Wait<T>(Func<T> value) where T : class
        {
            for (int i = 0; i < 200 && value() == null; i++)
            {
                Thread.Sleep(50);
            }
            return value();
        }

        [Fact]
        public void MessagesAndFilesCrossTheSocket()
        {
            int port = FreePort();
            string message = null;
            FileReceivedEventArgs received = null;
            using (var socketFacade = new SocketFacade())
            {
                socketFacade.MessageReceived += args => message = args.Message;
                socketFacade.FileReceived += args => received = args;
                socketFacade.StartServer(port);

                using (var client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    byte[] echo = Encoding.UTF8.GetBytes("ECHO {\"message\":\"hi\"}");
                    stream.Write(echo, 0, echo.Length);
                    Assert.Equal("ECHO {\"message\":\"hi\"}", Wait(() => message));

                    byte[] photo = Enumerable.Range(0, 30000).Select(i => (byte)(i * 7)).ToArray();
                    string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
                    // Called before any bytes are written, so the next 30000 bytes are taken as
                    // file content rather than as messages.
                    socketFacade.ReceiveFile(fileName, photo.Length);
                    // Three 10000-byte writes with pauses, so the file arrives over several reads.
                    for (int offset = 0; offset < photo.Length; offset += 10000)
                    {
                        stream.Write(photo, offset, 10000);
                        Thread.Sleep(50);
                    }
                    Assert.Equal(fileName, Wait(() => received).FileName);
                    Assert.Equal(photo.Length, received.Length);
                    Assert.Equal(photo, File.ReadAllBytes(fileName));

                    socketFacade.SendMessage("{\"status\":\"OK\"}");
                    byte[] buffer = new byte[100];
                    // A single Read is expected to return the whole short reply.
                    int count = stream.Read(buffer, 0, buffer.Length);
                    Assert.Equal("{\"status\":\"OK\"}", Encoding.UTF8.GetString(buffer, 0, count));
                }
                socketFacade.StopServer();
            }
        }

        [Fact]
        public void CallsOutOfOrderGiveTheirErrors()
        {
            string sendError = null;
            string receiveError = null;
            using (var socketFacade = new SocketFacade())
            {
                socketFacade.SendError += args => sendError = args.Message;
                socketFacade.ReceiveError += args => receiveError = args.Message;

                var busy = new TcpListener(IPAddress.Loopback, 0);
                busy.Start();
                // Starting on a port that is already in use throws.
                Assert.Throws<SocketLibrary.SocketException>(() => socketFacade.StartServer(((IPEndPoint)busy.LocalEndpoint).Port));
                busy.Stop();
                // Before a successful start, SendMessage and ReceiveFile report through their
                // events instead of throwing, while StopServer throws.
                socketFacade.SendMessage("hello");
                Assert.Equal("The server is not started.", sendError);
                socketFacade.ReceiveFile(Path.GetTempFileName(), 10);
                Assert.Equal("The server is not started.", receiveError);
                Assert.Equal("The server is not started.", Assert.Throws<SocketLibrary.SocketException>(() => socketFacade.StopServer()).Message);

                socketFacade.StartServer(FreePort());
                Assert.Equal("The server is already started.", Assert.Throws<SocketLibrary.SocketException>(() => socketFacade.StartServer(FreePort())).Message);
                // A target folder that does not exist is reported through ReceiveError with the
                // path in the message.
                socketFacade.ReceiveFile(Path.Combine(Path.GetTempPath(), "no-such-folder", "photo.png"), 10);
                Assert.Contains("no-such-folder", receiveError);
                socketFacade.StopServer();
            }
        }
    }
}
