/*
 * Coordinates the print server: it registers global error handlers, then opens the input channels
 * that configuration enables, which are a socket server, service discovery and a USB message
 * channel with a helper process that is restarted whenever it exits. Messages from the socket, the
 * USB channel or the main window are sorted into print commands, print-file commands or general
 * commands; general commands are built by CommandFactory and run on the UI thread, and their
 * results return through the static Command.CommandExecuted event. A socket print command first
 * stores its arguments in printCommandArgs and then asks the socket to receive the image;
 * SocketFacade_FileReceived later prints the finished file with those stored arguments. Printing
 * and slideshow copies run on background threads, and every response is serialized to JSON and
 * sent over whichever transports were created. Initialize must run after App.Instance and its
 * MainWindow exist, because it subscribes to both.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommandLibrary;
using log4net;
using Newtonsoft.Json;
using PrintLibrary;
using ServiceDiscoveryLibrary;
using SocketLibrary;
using XDMessaging;
using XDMessaging.Entities.Listeners;

namespace PrintServer
{
    /// <summary>
    /// Owns the transports and the helper process, and releases them in Dispose.
    /// </summary>
    internal class MainController : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// One logger for the class, named after the type found through reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Text last passed to DisplayMessage, kept so that an immediate repeat of the same text is
        /// dropped.
        /// </summary>
        private string previousMessage = string.Empty;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Does no work; all setup happens in Initialize.
        /// </summary>
        public MainController()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created in Initialize before any transport starts.
        /// </summary>
        public IPrinterManager PrinterManager { get; private set; }

        #endregion

        #region Member Variables

        private IImagePrinter imagePrinter;
        /// <summary>
        /// Arguments of the latest socket print command. SocketFacade_FileReceived reads them when
        /// the announced file arrives, and a finished print thread clears them, so the field is
        /// shared between threads.
        /// </summary>
        private PrintCommandArgs printCommandArgs;
        private ISocketFacade socketFacade;
        /// <summary>
        /// Runs the loop that keeps relaunching the USB helper process.
        /// </summary>
        private Thread mobileDeviceThread;
        /// <summary>
        /// The helper process started most recently by that loop.
        /// </summary>
        private Process mobileDeviceProcess;
        private IServiceDiscoveryFacade serviceDiscoveryFacade;
        /// <summary>
        /// Supplies the transport switches, ports, channel names, service name and slideshow folder
        /// read below.
        /// </summary>
        private Configuration configuration = new Configuration();
        private CommandFactory commandFactory = new CommandFactory();
        /// <summary>
        /// The broadcaster sends on ChannelNameServer and the listener receives on
        /// ChannelNameClient.
        /// </summary>
        private XDMessagingClient messagingClient;
        private IXDBroadcaster messagingBroadcaster;
        private IXDListener messagingListener;

        #endregion

        #region Destructor

        /// <summary>
        /// Calls Dispose(false), which releases nothing, because all cleanup sits under the
        /// disposing branch.
        /// </summary>
        ~MainController()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Releases the transports and the helper, then skips the finalizer, since the work is
        /// already done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Event hooks are attached first, so that failures during the transport setup below still
        /// reach the error handlers and the window.
        /// </summary>
        public void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            App.Instance.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // Static hook: the response of each executed command is sent back to the client
            // through SendResponse.
            Command.CommandExecuted += Command_CommandExecuted;

            // Lets the main window inject messages that take the same paths as socket messages.
            App.Instance.MainWindow.SendRequested += MainWindow_SendRequested;

            try
            {
                PrinterManager = new PrinterManager();
                imagePrinter = new ImagePrinter();
                imagePrinter.PrintStarted += ImagePrinter_PrintStarted;
                imagePrinter.PrintEnded += ImagePrinter_PrintEnded;

                // The socket server starts only when it is enabled and Default is "WIFI". The USB
                // channel needs Default "USB", so at most one of the two transports is ever
                // created.
                if (configuration.SocketEnabled && (configuration.Default == "WIFI"))
                {
                    socketFacade = new SocketFacade();
                    socketFacade.ClientClosed += SocketFacade_ClientClosed;
                    socketFacade.ClientConnected += SocketFacade_ClientConnected;
                    socketFacade.ConnectError += SocketFacade_ConnectError;
                    socketFacade.FileReceived += SocketFacade_FileReceived;
                    socketFacade.FileChunkReceived += SocketFacade_FileChunkReceived;
                    socketFacade.MessageReceived += SocketFacade_MessageReceived;
                    socketFacade.ReceiveError += SocketFacade_ReceiveError;
                    socketFacade.SendError += SocketFacade_SendError;
                    // From here on, socket events can fire on the socket library's threads.
                    socketFacade.StartServer(configuration.PortSocket);
                }

                // Service discovery depends only on its own switch, not on Default.
                if (configuration.ServiceEnabled)
                {
                    // This inner try keeps a discovery failure down to a warning, so it never
                    // reaches the outer catch that exits the process.
                    try
                    {
                        serviceDiscoveryFacade = new ServiceDiscoveryFacade();
                        serviceDiscoveryFacade.ServiceAdded += ServiceDiscoveryFacade_ServiceAdded;
                        serviceDiscoveryFacade.ServiceRemoved += ServiceDiscoveryFacade_ServiceRemoved;
                        serviceDiscoveryFacade.ServiceResolved += ServiceDiscoveryFacade_ServiceResolved;
                        serviceDiscoveryFacade.Listen();
                        // Advertises the service under ServiceName with the socket port.
                        serviceDiscoveryFacade.RegisterService(configuration.ServiceName, (short)configuration.PortSocket);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Could not start service discovery: " + e.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                if (configuration.UsbEnabled && (configuration.Default == "USB"))
                {
                    messagingClient = new XDMessagingClient();
                    messagingBroadcaster = messagingClient.Broadcasters.GetBroadcasterForMode(XDTransportMode.HighPerformanceUI);
                    messagingListener = messagingClient.Listeners.GetListenerForMode(XDTransportMode.HighPerformanceUI);
                    messagingListener.MessageReceived += MessagingListener_MessageReceived;
                    // Only this channel is listened to; replies to the helper go out on
                    // ChannelNameServer in SendMessage.
                    messagingListener.RegisterChannel(configuration.ChannelNameClient);

                    // Runs forever: kill any running helper, start a new one with the server
                    // channel, client channel and device port as arguments, wait for it to exit,
                    // pause, and start again. If the helper crashes, a new one is running about
                    // half a second later.
                    mobileDeviceThread = new Thread(() =>
                    {
                        while (true)
                        {
                            try
                            {
                                // Removes helpers left from an earlier run or loop pass, so that
                                // only one instance is running.
                                KillMobileDeviceProcess();

                                ProcessStartInfo processStartInfo = new ProcessStartInfo("MobileDeviceProcess.exe",
                                    string.Format("{0} {1} {2}",
                                    configuration.ChannelNameServer, configuration.ChannelNameClient, configuration.PortMobileDevice));
                                processStartInfo.CreateNoWindow = true;
                                processStartInfo.UseShellExecute = false;
                                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                // Runs the helper with the server executable's folder as its
                                // working directory.
                                processStartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                                mobileDeviceProcess = new Process();
                                mobileDeviceProcess.StartInfo = processStartInfo;
                                mobileDeviceProcess.Start();
                                mobileDeviceProcess.WaitForExit();
                            }
                            catch (Exception e)
                            {
                                DisplayErrorMessage(e.Message);
                            }
                            finally
                            {
                                // Runs after both success and failure, so a helper that fails at
                                // once cannot make the loop spin without pause.
                                Thread.Sleep(500);
                            }
                        }
                    });
                    // Nothing marks this thread as background; Dispose aborts it.
                    mobileDeviceThread.Start();
                }
            }
            catch (Exception e)
            {
                // Any other setup failure is fatal: a message box is shown and the process exits
                // with code -1.
                DisplayFatalError(e.Message);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// This and the next two public methods add a severity prefix ("ERROR: ", none, "WARNING:
        /// ") and pass the text on to DisplayMessage.
        /// </summary>
        public void DisplayErrorMessage(string message)
        {
            DisplayErrorMessageWithoutLock(message);
        }

        public void DisplayInformationMessage(string message)
        {
            DisplayInformationMessageWithoutLock(message);
        }

        public void DisplayWarningMessage(string message)
        {
            DisplayWarningMessageWithoutLock(message);
        }

        /// <summary>
        /// Runs a general command. Only a failure to build the command produces an error response
        /// here; errors raised during execution are caught and displayed in ExecuteCommand, and
        /// success responses come through Command_CommandExecuted.
        /// </summary>
        internal void ProcessMessage(string message)
        {
            CommandResponse commandResponse = null;

            // The text passes through CommandFactory.ReplaceSmartWithStraight before it is
            // displayed and parsed.
            string changedMessage = CommandFactory.ReplaceSmartWithStraight(message);
            DisplayInformationMessage("Processing Message: " + changedMessage);
            try
            {
                Command command = commandFactory.FromMessage(changedMessage);
                ExecuteCommand(command);
            }
            catch (Exception e)
            {
                // If FromMessage or the dispatch throws, the exception message becomes an error
                // response for the client.
                commandResponse = CommandResponse.CreateErrorResponse(e.Message);
            }

            if (commandResponse != null)
            {
                SendResponse(commandResponse);
            }
        }

        /// <summary>
        /// Kills every process named MobileDeviceProcess, whoever started it, and ignores any
        /// failure. Static, so it can run from the helper loop and the error handlers alike.
        /// </summary>
        internal static void KillMobileDeviceProcess()
        {
            try
            {
                Array.ForEach(Process.GetProcessesByName("MobileDeviceProcess"), process => process.Kill());
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only explicit disposal releases anything. Socket shutdown runs on its own thread so that
        /// Dispose does not wait for it, while discovery and the helper are stopped at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (socketFacade != null)
                {
                    Thread thread = new Thread(() =>
                    {
                        socketFacade.Dispose();
                        socketFacade = null;
                    });
                    thread.Start();
                }

                if (serviceDiscoveryFacade != null)
                {
                    serviceDiscoveryFacade.Dispose();
                }

                if (mobileDeviceThread != null)
                {
                    try
                    {
                        // The loop is aborted before the kills; otherwise it would start a new
                        // helper as soon as the current one exits.
                        mobileDeviceThread.Abort();
                        mobileDeviceProcess.Kill();
                        KillMobileDeviceProcess();
                    }
                    catch (Exception e)
                    {
                        // Cleanup errors are logged and not rethrown, so disposal finishes.
                        log.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// Drops a message only when it equals the one just shown: "A", "A" shows once, while "A",
        /// "B", "A" shows all three. Every shown message is logged; the window is updated only
        /// while App.Instance exists.
        /// </summary>
        private void DisplayMessage(string message)
        {
            if (!message.Equals(previousMessage))
            {
                log.Info(message);
                if (App.Instance != null)
                {
                    App.Instance.MainWindow.DisplayMessage(message);
                }
                previousMessage = message;
            }
        }

        private void DisplayErrorMessageWithoutLock(string message)
        {
            DisplayMessage("ERROR: " + message);
        }

        /// <summary>
        /// To be used if no GUI is displayed
        /// </summary>
        private void DisplayFatalError(string message)
        {
            // A failure to show the box is swallowed, because this runs when normal display has
            // already failed or is not available.
            try
            {
                MessageBox.Show(message, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception)
            {
            }
        }

        private void DisplayInformationMessageWithoutLock(string message)
        {
            DisplayMessage(message);
        }

        private void DisplayWarningMessageWithoutLock(string message)
        {
            DisplayMessage("WARNING: " + message);
        }

        /// <summary>
        /// A missing file is a no-op, and delete failures are displayed rather than thrown.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                DisplayErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// Runs the command synchronously on the UI dispatcher at Send priority, so the caller
        /// waits until it finishes. Exceptions are displayed here and not rethrown.
        /// </summary>
        private void ExecuteCommand(Command command)
        {
            App.Instance.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                try
                {
                    command.Execute();
                }
                catch (Exception e)
                {
                    DisplayErrorMessage(e.Message);
                }
            }));
        }

        /// <summary>
        /// Returns 0 for a missing file or any error while reading the size.
        /// </summary>
        private int GetFileLength(string fileName)
        {
            int contentLength = 0;

            try
            {
                if (File.Exists(fileName))
                {
                    contentLength = (int)new FileInfo(fileName).Length;
                }
            }
            catch (Exception)
            {
                contentLength = 0;
            }

            return contentLength;
        }

        /// <summary>
        /// Builds the slideshow file name. "photo" with "jpg" or ".jpg" gives "photo.jpg";
        /// "photo.png" stays unchanged because it already has a dot; a null or empty name gives "",
        /// which skips the slideshow copy in PrintFile.
        /// </summary>
        private string GetNameFileName(string name, string imageType)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(name))
            {
                sb.Append(name);

                if (!name.Contains(".") && (imageType.Length > 0))
                {
                    if (!imageType.StartsWith("."))
                    {
                        sb.Append(".");
                    }
                    sb.Append(imageType);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a unique path for an incoming image:
        /// temp\images\&lt;event&gt;\&lt;timestamp&gt;-&lt;guid&gt;.&lt;ext&gt;. The event defaults
        /// to today's yyyyMMdd, and the extension is lower-cased with its dots removed, so ".JPG"
        /// becomes "jpg".
        /// </summary>
        private string GetTemporaryFileName(string extension, string eventName = null)
        {
            string baseDir = Path.GetTempPath();
            if (eventName == null)
                eventName = DateTime.Now.ToString("yyyyMMdd");

            try
            {
                string fileName = baseDir + "\\images\\" + eventName + "\\" + DateTime.Now.ToString("yyyyMMddhhmmssffff-") + Guid.NewGuid() + "." + extension.ToLower().Replace(".", string.Empty);
                // An event name such as "..\x" resolves outside the images folder, so it throws
                // here. Like a failure to create the folder, that lands in the catch and falls
                // back to a file directly in the temp folder.
                if (!IsInsideFolder(baseDir + "\\images", fileName))
                    throw new ArgumentException("Invalid event name: " + eventName);

                if (!Directory.Exists(baseDir + "\\images\\" + eventName))
                    Directory.CreateDirectory(baseDir + "\\images\\" + eventName);

                return fileName;
            }
            catch (Exception) {
                return Path.GetTempPath() + Guid.NewGuid() + "." + extension.ToLower().Replace(".", string.Empty);
            }
        }

        /// <summary>
        /// Logs and displays the exception. If that display itself throws, a message box is tried
        /// instead. The finally kills the helper processes in every case, including a null
        /// exception, which is otherwise ignored.
        /// </summary>
        private void HandleUnhandledException(Exception e)
        {
            try
            {
                if (e != null)
                {
                    log.Fatal(e);
                    DisplayErrorMessage(e.Message);
                }
            }
            catch (Exception)
            {
                string errorMessage = e == null ? "Unknown error" : e.Message;
                DisplayFatalError(errorMessage);
            }
            finally
            {
                KillMobileDeviceProcess();
            }
        }

        /// <summary>
        /// Normalizes both paths and adds a trailing separator to the folder, so a sibling folder
        /// whose name merely begins with the same text does not count. Example: C:\t\images2\a is
        /// not inside C:\t\images, because the prefix C:\t\images\ does not match. The comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks only the lower-cased extension, so "clip.MP4" counts as a video and "clip.mov"
        /// does not.
        /// </summary>
        private static bool IsVideo(string fileName)
        {
            return Path.GetExtension(fileName).ToLower().EndsWith("mp4");
        }

        /// <summary>
        /// Starts up to two independent background jobs. Printing needs print, isPrintable and a
        /// file that is not a video; the slideshow copy needs showSlideshow, a target name and a
        /// configured slideshow folder.
        /// </summary>
        private void PrintFile(string fileName, string targetFileName, string printerName, string pageSize, int copiesCount, PrintBorder border, PrintMargin margin, bool isPrintable, bool showSlideshow, bool print, string eventName)
        {
            if (print && isPrintable && !IsVideo(fileName))
            {
                // This job's arguments, so that ending it never clears those of a later job
                PrintCommandArgs jobCommandArgs = printCommandArgs;
                new Thread(() =>
                {
                    // Background, so a pending print does not keep the process alive at shutdown.
                    Thread.CurrentThread.IsBackground = true;

                    try
                    {
                        SetPrintingInProgressDisplayed(true);
                        // The rotation flag comes from configuration for the chosen printer.
                        imagePrinter.PrintFile(fileName, printerName, pageSize, copiesCount, border, margin, configuration.useRotatedImage(printerName));
                    }
                    catch (Exception e)
                    {
                        // On failure the flag is cleared at once and the error is shown; the
                        // finally clears it again.
                        SetPrintingInProgressDisplayed(false);
                        DisplayErrorMessage("Could not print: " + e.Message);
                    }
                    finally
                    {
                        // Atomic compare: if job A ends after print command B has stored its
                        // arguments, the field holds B's, the comparison with A's fails and the
                        // field is left alone.
                        Interlocked.CompareExchange(ref printCommandArgs, null, jobCommandArgs);

                        if (App.Instance != null)
                        {
                            // Cleared whether the print succeeded or failed.
                            App.Instance.MainWindow.PrintingInProgressDisplayed = false;
                        }
                    }
                }).Start();
            }

            if (showSlideshow && !string.IsNullOrEmpty(targetFileName) && !string.IsNullOrEmpty(configuration.PathNameSlideshow))
            {
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    try
                    {
                        // The target is <slideshow>\<event>\<name>; any combination that resolves
                        // outside the slideshow folder is rejected.
                        string targetPath = Path.Combine(configuration.PathNameSlideshow, eventName, targetFileName);
                        if (!IsInsideFolder(configuration.PathNameSlideshow, targetPath))
                        {
                            throw new ArgumentException("Invalid event or file name");
                        }
                        // Copies without overwrite, so an existing target raises an error, which
                        // is displayed in the catch below.
                        File.Copy(fileName, targetPath);
                    }
                    catch (Exception e)
                    {
                        string message = string.Format("Could not copy to \"{0}\": {1}", targetFileName, e.Message);
                        DisplayErrorMessage(message);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Runs on the UI thread: starts a new instance of the application's executable, then shuts
        /// this one down.
        /// </summary>
        private void Restart()
        {
            App.Instance.Dispatcher.Invoke(new Action(() =>
            {
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Sends to each transport that exists. Initialize creates at most one of the two, so in
        /// practice one is used; send errors are displayed and not thrown.
        /// </summary>
        private void SendMessage(string message)
        {
            try
            {
                if (socketFacade != null)
                {
                    DisplayInformationMessage("Sending Message to Socket: " + message);
                    socketFacade.SendMessage(message);
                }

                if (messagingBroadcaster != null)
                {
                    DisplayInformationMessage("Sending Message to USB Process: " + message);
                    messagingBroadcaster.SendToChannel(configuration.ChannelNameServer, message);
                }
            }
            catch (Exception e)
            {
                DisplayErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// The response is serialized with Json.NET and sent as text.
        /// </summary>
        private void SendResponse(CommandResponse response)
        {
            string json = JsonConvert.SerializeObject(response);
            SendMessage(json);
        }

        /// <summary>
        /// Checks for null because this also runs from worker threads during startup or shutdown.
        /// </summary>
        private void SetPrintingInProgressDisplayed(bool displayed)
        {
            if (App.Instance != null)
            {
                App.Instance.MainWindow.PrintingInProgressDisplayed = displayed;
            }
        }

        #endregion

        #region Event Handlers

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e.ExceptionObject as Exception);
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from ending the application.
            e.Handled = true;
            HandleUnhandledException(e.Exception);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }

        /// <summary>
        /// Each executed command's response goes back over the active transports.
        /// </summary>
        private void Command_CommandExecuted(Command.CommandExecutedEventArgs args)
        {
            SendResponse(args.CommandResponse);
        }

        /// <summary>
        /// For a print command, the window asks the user for an image file instead of receiving one
        /// over the socket. An OK response is sent once when the command is accepted and again
        /// after a file is chosen. A print-file command prints the named file, with the file's own
        /// name as the slideshow target. Any other text runs as a general command.
        /// </summary>
        private void MainWindow_SendRequested(MainWindow.SendRequestedEventArgs args)
        {
            // This local hides the field, so this path never changes the socket job's stored
            // arguments.
            PrintCommandArgs printCommandArgs;
            if (commandFactory.IsPrintCommand(args.Message, out printCommandArgs))
            {
                SetPrintingInProgressDisplayed(true);

                SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));

                DisplayInformationMessage("Printing image: " + JsonConvert.SerializeObject(printCommandArgs));
                string fileName = App.Instance.MainWindow.PromptFileNameImage();
                if (fileName != null)
                {
                    SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));
                    PrintFile(fileName, GetNameFileName(printCommandArgs.Name, printCommandArgs.ImageType), printCommandArgs.PrinterName, printCommandArgs.PageSize, printCommandArgs.CopiesCount, printCommandArgs.Border, printCommandArgs.Margin, printCommandArgs.IsPrintable, printCommandArgs.ShowSlideshow, true, printCommandArgs.EventName);
                }
            }
            else
            {
                PrintFileCommandArgs printFileCommandArgs;
                if (commandFactory.IsPrintFileCommand(args.Message, out printFileCommandArgs))
                {
                    SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));

                    DisplayInformationMessage("Printing Image from Main Window: " + JsonConvert.SerializeObject(printFileCommandArgs));
                    PrintFile(printFileCommandArgs.FileName, Path.GetFileName(printFileCommandArgs.FileName), printFileCommandArgs.PrinterName, printFileCommandArgs.PageSize, printFileCommandArgs.CopiesCount, printFileCommandArgs.Border, printFileCommandArgs.Margin, printFileCommandArgs.IsPrintable, printFileCommandArgs.ShowSlideshow, true, printFileCommandArgs.EventName);
                }
                else
                {
                    ProcessMessage(args.Message);
                }
            }
        }

        private void ImagePrinter_PrintEnded(PrintEndedEventArgs args)
        {
            SetPrintingInProgressDisplayed(false);

            DisplayInformationMessage("Printing Complete");
        }

        private void ImagePrinter_PrintStarted(PrintStartedEventArgs args)
        {
        }

        private void MessagingListener_MessageReceived(object sender, XDMessageEventArgs args)
        {
            // Datagrams on other channels are ignored.
            if (args.DataGram.Channel.Equals(configuration.ChannelNameClient))
            {
                string json = args.DataGram.Message;
                DisplayInformationMessage("Received Message from USB Process: " + json);
                PrintCommandArgs printCommandArgs;
                // Print commands are refused here with a displayed error, and no response is sent.
                if (commandFactory.IsPrintCommand(json, out printCommandArgs))
                {
                    DisplayErrorMessage("Unexpected Print Command");
                }
                else
                {
                    PrintFileCommandArgs printFileCommandArgs;
                    if (commandFactory.IsPrintFileCommand(json, out printFileCommandArgs))
                    {
                        // The OK response is sent before the print thread starts, so the client
                        // does not wait for the printer.
                        SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));
                        PrintFile(printFileCommandArgs.FileName, Path.GetFileName(printFileCommandArgs.FileName), printFileCommandArgs.PrinterName, printFileCommandArgs.PageSize, printFileCommandArgs.CopiesCount, printFileCommandArgs.Border, printFileCommandArgs.Margin, printFileCommandArgs.IsPrintable, printFileCommandArgs.ShowSlideshow, true, printFileCommandArgs.EventName);
                    }
                    else
                    {
                        ProcessMessage(json);
                    }
                }
            }
        }

        private void SocketFacade_ClientConnected(ClientConnectedEventArgs args)
        {
            DisplayInformationMessage("Socket Client Connected: " + args.RemoteEndPoint);
        }

        private void SocketFacade_ClientClosed(ClientClosedEventArgs args)
        {
            DisplayInformationMessage("Socket Client Closed: " + args.RemoteEndPoint);
        }

        private void SocketFacade_ConnectError(ConnectErrorEventArgs args)
        {
            DisplayInformationMessage("Socket Client Connect Error: " + args.Message);
        }

        /// <summary>
        /// Completes the transfer started by a socket print command. It prints with the arguments
        /// that SocketFacade_MessageReceived stored in printCommandArgs.
        /// </summary>
        private void SocketFacade_FileReceived(FileReceivedEventArgs args)
        {
            DisplayInformationMessage("Received Image from Socket, and Printing: \"" + args.FileName + "\"");
            SendResponse(CommandResponse.CreateOKResponse(FileResponseData.FromArgs(args)));

            PrintFile(args.FileName, GetNameFileName(printCommandArgs.Name, printCommandArgs.ImageType), printCommandArgs.PrinterName, printCommandArgs.PageSize, printCommandArgs.CopiesCount, printCommandArgs.Border, printCommandArgs.Margin, printCommandArgs.IsPrintable, printCommandArgs.ShowSlideshow, true, printCommandArgs.EventName);
            SetPrintingInProgressDisplayed(false);
        }

        private void SocketFacade_FileChunkReceived(FileChunkReceivedEventArgs args)
        {
            // Progress goes only to the log, not to the window.
            string message = string.Format("File chunk received: {0} chunk bytes received, {1} of {2} total bytes received", args.ReceivedLength, args.TotalReceivedLength, args.TotalLength);
            log.Info(message);
        }

        /// <summary>
        /// A print command leads to an OK response, stores the arguments and starts a file receive
        /// of Length bytes; printing follows in SocketFacade_FileReceived. A print-file command
        /// prints a path on this machine without sending a response here. Other text runs as a
        /// general command.
        /// </summary>
        private void SocketFacade_MessageReceived(MessageReceivedEventArgs args)
        {
            DisplayInformationMessage("Received Message from Socket: " + args.Message);

            PrintCommandArgs printCommandArgs;
            if (commandFactory.IsPrintCommand(args.Message, out printCommandArgs))
            {
                SetPrintingInProgressDisplayed(true);

                SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));

                // Stored for SocketFacade_FileReceived; the next print command replaces it.
                this.printCommandArgs = printCommandArgs;

                DisplayInformationMessage("Receiving Image from Socket: " + JsonConvert.SerializeObject(printCommandArgs));
                // Example: ImageType "jpg" with EventName "party" receives into
                // temp\images\party\<timestamp>-<guid>.jpg.
                socketFacade.ReceiveFile(GetTemporaryFileName(printCommandArgs.ImageType, printCommandArgs.EventName), printCommandArgs.Length);
            }
            else
            {
                PrintFileCommandArgs printFileCommandArgs;
                if (commandFactory.IsPrintFileCommand(args.Message, out printFileCommandArgs))
                {
                    DisplayInformationMessage("Printing: " + printFileCommandArgs.FileName);
                    PrintFile(printFileCommandArgs.FileName, Path.GetFileName(printFileCommandArgs.FileName), printFileCommandArgs.PrinterName,
                        printFileCommandArgs.PageSize, printFileCommandArgs.CopiesCount, printFileCommandArgs.Border, printFileCommandArgs.Margin, printFileCommandArgs.IsPrintable, printFileCommandArgs.ShowSlideshow, true, printFileCommandArgs.EventName);
                }
                else
                {
                    ProcessMessage(args.Message);
                }
            }
        }

        private void SocketFacade_ReceiveError(ReceiveErrorEventArgs args)
        {
            DisplayErrorMessage("Socket Receive Error: " + args.Message);
        }

        private void SocketFacade_SendError(SendErrorEventArgs args)
        {
            DisplayErrorMessage("Socket Send Error: " + args.Message);
        }

        /// <summary>
        /// This handler and the two after it only report discovery changes in the window and log.
        /// </summary>
        private void ServiceDiscoveryFacade_ServiceAdded(ServiceAddedEventArgs args)
        {
            DisplayInformationMessage("Service added: " + args.Service.Name);
        }

        private void ServiceDiscoveryFacade_ServiceRemoved(ServiceRemovedEventArgs args)
        {
            DisplayInformationMessage("Service removed: " + args.Service.Name);
        }

        private void ServiceDiscoveryFacade_ServiceResolved(ServiceResolvedEventArgs args)
        {
            DisplayInformationMessage("Service resolved: " + args.ResolvedService.FullName);
        }

        #endregion
    }
}
