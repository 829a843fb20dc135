using CommandLibrary;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using XDMessaging;
using XDMessaging.Entities.Listeners;

namespace MobileDeviceProcess
{
    // Relays messages between the mobile device and PrintServer
    class Program
    {
        // Starts the process with the arguments "<ChannelNameServer> <ChannelNameClient> <PortMobileDevice>"
        static void Main(string[] args)
        {
            string channelNameServer = args[0];
            string channelNameClient = args[1];
            ushort port = ushort.Parse(args[2]);

            Logger logger = Logger.CreateInstance(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileDeviceProcess.log"));
            logger.LogInfo(string.Format("Listening on channel {0}, sending on channel {1}, device port {2}", channelNameServer, channelNameClient, port));

            XDMessagingClient messagingClient = new XDMessagingClient();
            IXDBroadcaster messagingBroadcaster = messagingClient.Broadcasters.GetBroadcasterForMode(XDTransportMode.HighPerformanceUI);
            IXDListener messagingListener = messagingClient.Listeners.GetListenerForMode(XDTransportMode.HighPerformanceUI);

            MobileDeviceController mobileDeviceController = new MobileDeviceController();

            // Hand each message from PrintServer to the device
            messagingListener.MessageReceived += (sender, e) =>
            {
                logger.LogInfo("Sending to device: " + e.DataGram.Message);
                mobileDeviceController.SendMessage(e.DataGram.Message);
            };
            messagingListener.RegisterChannel(channelNameServer);

            // Relay each message from the device but PRINT, whose file the controller receives itself
            PrintCommandArgs printCommandArgs = null;
            mobileDeviceController.MessageReceived += e =>
            {
                logger.LogInfo("Received from device: " + e.Message);
                if (!new CommandFactory().IsPrintCommand(e.Message, out printCommandArgs))
                {
                    messagingBroadcaster.SendToChannel(channelNameClient, e.Message);
                }
            };
            // Ask PrintServer to print the received file
            mobileDeviceController.FileReceived += e =>
            {
                logger.LogInfo("Received file: " + e.FileName);
                messagingBroadcaster.SendToChannel(channelNameClient, PrintFileCommand.Name + " " + JsonConvert.SerializeObject(PrintFileCommandArgs.FromPrintCommandArgs(printCommandArgs, e.FileName)));
            };
            mobileDeviceController.ErrorOccurred += e => logger.LogError(e.Message);
            mobileDeviceController.Initialize(port);

            // Stay up until PrintServer kills the process
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
