/*
 * Covers the USB path from phone to print server. MobileDeviceProcessTests starts
 * MobileDeviceProcess.exe under mono with a server channel, a client channel and a TCP port, and
 * the process connects back to that port. Text the process reads from the socket is forwarded onto
 * the client channel, and text broadcast on the server channel is written back to the socket. A
 * PRINT message followed by raw image bytes is acknowledged twice over TCP, then announced as a
 * print-file message naming the saved file. MobileDeviceControllerTests runs the controller in
 * this process and also checks that Logger trims an oversized log file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommandLibrary;
using MobileDeviceLibrary;
using MobileDeviceProcess;
using Newtonsoft.Json.Linq;
using XDMessaging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MobileDeviceProcess.exe started as PrintServer starts it, with a loopback listener playing
    /// the iPhone app and a listener on the client channel playing PrintServer.
    /// </summary>
    public class MobileDeviceProcessTests
    {
        private sealed class App : IDisposable
        {
            /// <summary>
            /// Both channel names are unique for each App, so one process's traffic cannot reach
            /// another App's channels.
            /// </summary>
            public readonly string ChannelServer = "srv" + Guid.NewGuid().ToString("N");
            public readonly string ChannelClient = "cli" + Guid.NewGuid().ToString("N");
            public readonly NetworkStream Stream;
            /// <summary>
            /// Filled by the XDMessaging listener and drained by NextClientMessage; because it
            /// blocks, the test can wait with a timeout.
            /// </summary>
            private readonly BlockingCollection<string> clientMessages = new BlockingCollection<string>();
            private readonly Process process;
            private readonly TcpClient connection;
            /// <summary>
            /// Text read past the last matched part is kept here for the next ReadUntil.
            /// </summary>
            private string received = string.Empty;

            public App()
            {
                // Port 0 lets the OS pick a free port, which is passed to the process as its third
                // argument.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // The client channel is registered before the process starts, so nothing the
                // process relays early is lost.
                var messagingListener = new XDMessagingClient().Listeners.GetListenerForMode(XDTransportMode.HighPerformanceUI);
                messagingListener.MessageReceived += (sender, e) => clientMessages.Add(e.DataGram.Message);
                messagingListener.RegisterChannel(ChannelClient);

                var startInfo = new ProcessStartInfo("mono", $"MobileDeviceProcess.exe {ChannelServer} {ChannelClient} {((IPEndPoint)listener.LocalEndpoint).Port}")
                {
                    UseShellExecute = false,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
                // Gives the child process a device list of one udid=name pair.
                startInfo.EnvironmentVariables["IMOBILEDEVICE_DEVICES"] = "0000-test=Test iPhone";
                process = Process.Start(startInfo);

                // The process must connect back within 30 seconds; the listener then stops,
                // because only this one connection is used.
                var accepted = listener.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(TimeSpan.FromSeconds(30)), "the process did not connect");
                listener.Stop();
                connection = accepted.Result;
                Stream = connection.GetStream();
                // Each read blocks for at most 20 seconds, so a silent process fails the test with
                // an IOException instead of hanging it.
                Stream.ReadTimeout = 20000;
            }

            public void Send(string message)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                Stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Reads until the text from the process holds the part, and returns all up to its end.
            /// </summary>
            public string ReadUntil(string part)
            {
                // Reads 4096-byte chunks until the accumulated text contains part. It then returns
                // everything up to and including the first occurrence and keeps the rest. For
                // example, received "A}}B" with part "}}" returns "A}}" and leaves "B".
                byte[] buffer = new byte[4096];
                while (!received.Contains(part))
                {
                    received += Encoding.UTF8.GetString(buffer, 0, Stream.Read(buffer, 0, buffer.Length));
                }
                int end = received.IndexOf(part) + part.Length;
                string read = received.Substring(0, end);
                received = received.Substring(end);
                return read;
            }

            public string NextClientMessage()
            {
                string message;
                Assert.True(clientMessages.TryTake(out message, TimeSpan.FromSeconds(20)), "nothing arrived on the client channel");
                return message;
            }

            /// <summary>
            /// Kills the process and waits for it to exit, so it does not outlive the test.
            /// </summary>
            public void Dispose()
            {
                connection.Close();
                process.Kill();
                process.WaitForExit();
            }
        }

        [Fact]
        public void MessagesAreRelayedBothWays()
        {
            using (var app = new App())
            {
                // Text sent by the phone side arrives unchanged on the client channel.
                app.Send("ECHO {\"message\":\"hi\"}");
                Assert.Equal("ECHO {\"message\":\"hi\"}", app.NextClientMessage());

                // A broadcast on the server channel plays PrintServer's reply, and the process
                // writes it to the socket as is.
                new XDMessagingClient().Broadcasters.GetBroadcasterForMode(XDTransportMode.HighPerformanceUI).SendToChannel(app.ChannelServer, "{\"status\":\"OK\"}");
                Assert.Equal("{\"status\":\"OK\"}", app.ReadUntil("{\"status\":\"OK\"}"));
            }
        }

        [Fact]
        public void PhotoOverUsbBecomesAPrintFileCommand()
        {
            // Five thousand patterned bytes (i * 7 truncated to a byte), so a dropped or reordered
            // chunk changes the saved file.
            byte[] photo = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            using (var app = new App())
            {
                // A length of 5000 tells the process that 5000 raw bytes follow the PRINT message.
                app.Send("PRINT {\"length\":5000,\"imageType\":\"png\",\"printerName\":\"PDF\",\"pageSize\":\"A4\",\"copies\":2,\"border\":{\"width\":3},\"margins\":{\"left\":10,\"top\":20},\"isPrintable\":true,\"showSlideshow\":true,\"print\":true}");
                // The first reply acknowledges the PRINT before any image bytes are sent.
                Assert.Equal("{\"status\":\"OK\",\"statusMessage\":\"\",\"data\":{}}", app.ReadUntil("}}"));
                // Sent in pieces of 1500, 1500, 1500 and 500 bytes with pauses, so the process has
                // to assemble the file from several reads.
                for (int offset = 0; offset < photo.Length; offset += 1500)
                {
                    app.Stream.Write(photo, offset, Math.Min(1500, photo.Length - offset));
                    Thread.Sleep(50);
                }
                // The second reply confirms the received length once all 5000 bytes are in.
                Assert.Equal("{\"status\":\"OK\",\"statusMessage\":\"\",\"data\":{\"length\":5000}}", app.ReadUntil("}}"));

                PrintFileCommandArgs args;
                // The saved file is then announced on the client channel as a print-file message
                // that carries the original settings.
                Assert.True(new CommandFactory().IsPrintFileCommand(app.NextClientMessage(), out args));
                Assert.Equal(photo, File.ReadAllBytes(args.FileName));
                // The file's extension comes from imageType.
                Assert.Equal(".png", Path.GetExtension(args.FileName));
                Assert.Equal(new object[] { "PDF", "A4", 2, 3, 10, 20, true, true }, new object[] { args.PrinterName, args.PageSize, args.CopiesCount, args.Border.Width, args.Margin.Left, args.Margin.Top, args.IsPrintable, args.ShowSlideshow });
            }
        }
    }

    /// <summary>
    /// MobileDeviceController and its facade in this process, on the stand-in's devices.
    /// </summary>
    public class MobileDeviceControllerTests
    {
        [Fact]
        public void ControllerConnectsToTheDevicesAndEndsWhenTheAppCloses()
        {
            // Two devices given as udid=name pairs separated by a semicolon.
            Environment.SetEnvironmentVariable("IMOBILEDEVICE_DEVICES", "0000-a=Phone A;0000-b=Phone B");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var messages = new BlockingCollection<string>();
            var errors = new BlockingCollection<string>();
            var files = new BlockingCollection<string>();
            var connected = new BlockingCollection<string>();

            var controller = new MobileDeviceController();
            controller.MessageReceived += args => messages.Add(args.Message);
            controller.ErrorOccurred += args => errors.Add(args.Message);
            controller.FileReceived += args => files.Add(args.FileName);
            // The controller dials this port, and AcceptTcpClient below blocks until it does.
            controller.Initialize((ushort)((IPEndPoint)listener.LocalEndpoint).Port);
            // Attached after Initialize, yet by the end it must have recorded exactly one
            // connection, 0000-a.
            MobileDeviceFacade.Instance.DeviceConnected += args => connected.Add(args.Udid);
            using (TcpClient app = listener.AcceptTcpClient())
            {
                MobileDeviceFacade facade = MobileDeviceFacade.Instance;
                // Polls up to 200 times at 50 ms, about 10 seconds, until the facade reports a
                // connection.
                for (int i = 0; i < 200 && !facade.IsConnected(); i++)
                {
                    Thread.Sleep(50);
                }
                // Devices come back in the order given, and an unknown udid throws.
                Assert.Equal(new[] { "0000-a", "0000-b" }, facade.GetDeviceUDIDs());
                Assert.Equal("Phone B", facade.GetDeviceName("0000-b"));
                Assert.Throws<MobileDeviceException>(() => facade.GetDeviceName("0000-c"));

                string connectionError = null;
                facade.DeviceConnectionError += args => connectionError = args.Message;
                // Connecting while already connected is reported through DeviceConnectionError
                // rather than thrown.
                facade.Connect("0000-a");
                Assert.Equal("Already connected.", connectionError);

                // 7 is the byte length of "ECHO {}".
                app.GetStream().Write(Encoding.UTF8.GetBytes("ECHO {}"), 0, 7);
                string message;
                Assert.True(messages.TryTake(out message, TimeSpan.FromSeconds(20)));
                Assert.Equal("ECHO {}", message);

                // The app stops after 1000 of the photo's 5000 bytes.
                NetworkStream stream = app.GetStream();
                stream.ReadTimeout = 20000;
                byte[] print = Encoding.UTF8.GetBytes("PRINT {\"length\":5000,\"imageType\":\"png\"}");
                stream.Write(print, 0, print.Length);
                // Reads up to 100 bytes of the PRINT acknowledgement before sending only part of
                // the photo.
                stream.Read(new byte[100], 0, 100);
                stream.Write(new byte[1000], 0, 1000);

                var disconnected = new BlockingCollection<string>();
                facade.DeviceDisconnected += args => disconnected.Add(args.Udid);
                app.Close();
                string error;
                // Discards earlier errors until "Device disconnected" arrives, or until 20 seconds
                // pass with nothing new.
                while (errors.TryTake(out error, TimeSpan.FromSeconds(20)) && error != "Device disconnected")
                {
                }
                Assert.Equal("Device disconnected", error);
                string udid;
                Assert.True(disconnected.TryTake(out udid, TimeSpan.FromSeconds(20)));
                Assert.Equal("0000-a", udid);
                // After the disconnect, both the controller and the facade report that they are
                // not connected.
                Assert.False(controller.IsConnected);
                Assert.Equal("Not connected.", Assert.Throws<MobileDeviceException>(() => facade.SendMessage("hi")).Message);

                // Disposed while the receive loop waits for its next turn; the errors and files are
                // all in once it has ended.
                controller.Dispose();
                Thread.Sleep(1000);
                // Only errors raised after "Device disconnected" was taken remain: one receive
                // failure. The 1000 of 5000 bytes produced no file.
                Assert.Equal(new[] { "Could not receive message: Could not receive: UnknownError" }, errors.ToArray());
                Assert.Empty(files);
                Assert.Equal(new[] { "0000-a" }, connected.ToArray());
            }
            listener.Stop();
        }

        [Fact]
        public void LoggerTrimsAFileAtItsMaximum()
        {
            string fileName = Path.GetTempFileName();
            var content = new StringBuilder();
            // Builds just over 10,000,000 characters of numbered lines.
            for (int line = 0; content.Length < 10000000; line++)
            {
                content.Append("log line " + line + Environment.NewLine);
            }
            File.WriteAllText(fileName, content.ToString());

            // Creating the logger on an existing file is what trims it.
            Logger.CreateInstance(fileName);

            string text = content.ToString();
            // The kept text starts at the first line break found at or after index 5,000,000 and
            // runs to the end, so the file is cut on a line boundary and roughly halved.
            Assert.Equal(text.Substring(text.IndexOf(Environment.NewLine, 5000000)), File.ReadAllText(fileName));
            File.Delete(fileName);
        }
    }
}
