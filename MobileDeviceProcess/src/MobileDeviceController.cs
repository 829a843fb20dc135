using CommandLibrary;
using MobileDeviceLibrary;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;

namespace MobileDeviceProcess
{
    // Defines a controller to send/receive commands to/from a mobile device
    class MobileDeviceController : IDisposable
    {
        // Defines an error occurred event arguments class
        public class ErrorOccurredEventArgs : EventArgs
        {
            // Initializes an instance of the error occurred event arguments class
            public ErrorOccurredEventArgs(string message)
            {
                Message = message;
            }

            // Gets the error message
            public string Message { get; private set; }
        }

        // Defines an error occurred event handler
        public delegate void ErrorOccurredHandler(ErrorOccurredEventArgs args);

        // Defines a file received event arguments class
        public class FileReceivedEventArgs : EventArgs
        {
            // Initializes an instance of the file received event arguments class
            public FileReceivedEventArgs(string fileName)
            {
                FileName = fileName;
            }

            // Gets the file name
            public string FileName { get; private set; }
        }

        // Defines a file received event handler
        public delegate void FileReceivedHandler(FileReceivedEventArgs args);

        // Defines a file chunk received event arguments class
        public class FileChunkReceivedEventArgs : EventArgs
        {
            // Initializes an instance of the file chunk received event arguments class
            public FileChunkReceivedEventArgs(string fileChunkName)
            {
                FileChunkName = fileChunkName;
            }

            // Gets the file chunk name
            public string FileChunkName { get; private set; }
        }

        // Defines a file chunk received event handler
        public delegate void FileChunkReceivedHandler(FileChunkReceivedEventArgs args);

        // Defines a message received event arguments class
        public class MessageReceivedEventArgs : EventArgs
        {
            // Initializes an instance of the message received event arguments class
            public MessageReceivedEventArgs(string message)
            {
                Message = message;
            }

            // Gets the message
            public string Message { get; private set; }
        }

        // Defines a message received event handler
        public delegate void MessageReceivedHandler(MessageReceivedEventArgs args);

        // Defines an error occurred event
        public event ErrorOccurredHandler ErrorOccurred = (e) => { };

        // Defines a file received event
        public event FileReceivedHandler FileReceived = (e) => { };

        // Defines a file chunk received event
        public event FileChunkReceivedHandler FileChunkReceived = (e) => { };

        // Defines a message received event
        public event MessageReceivedHandler MessageReceived = (e) => { };

        IMobileDeviceFacade mobileDeviceFacade;

        // Gets a value indicating whether a connection is active
        public bool IsConnected
        {
            get
            {
                // Throws NullReferenceException if Initialize has not run or Dispose has cleared
                // the facade.
                return mobileDeviceFacade.IsConnected();
            }
        }

        // Initializes an instance of the mobile device controller class
        public MobileDeviceController()
        {
            // The facade stays null until Initialize. SendMessage and the connect handler check
            // for that.
            mobileDeviceFacade = null;
        }

        // Frees resources before the object is reclaimed
        ~MobileDeviceController()
        {
            // Finalizer path skips the facade, since it may already have been finalized.
            Dispose(false);
        }

        // Releases the resources used by this instance
        public void Dispose()
        {
            Dispose(true);
            // The facade is already released, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        // Initializes the application
        public void Initialize(ushort port)
        {
            try
            {
                // Create mobile device facade
                mobileDeviceFacade = MobileDeviceFacade.CreateInstance(port);
                // Handlers are attached only after creation succeeds. A failed CreateInstance
                // leaves the facade null.
                mobileDeviceFacade.DeviceConnected += MobileDeviceFacade_DeviceConnected;
                mobileDeviceFacade.DeviceConnectionError += MobileDeviceFacade_DeviceConnectionError;
                mobileDeviceFacade.DeviceDisconnected += MobileDeviceFacade_DeviceDisconnected;
                mobileDeviceFacade.FileReceived += MobileDeviceFacade_FileReceived;
                mobileDeviceFacade.FileChunkReceived += MobileDeviceFacade_FileChunkReceived;
                mobileDeviceFacade.MessageReceiveError += MobileDeviceFacade_MessageReceiveError;
                mobileDeviceFacade.MessageSendError += MobileDeviceFacade_MessageSendError;
            }
            catch (Exception e)
            {
                // The original exception stays available as InnerException.
                throw ProcessException.FromException(e);
            }
        }

        // Receives a file from the mobile device
        public void ReceiveFile(string localFileName, uint fileLength)
        {
            try
            {
                // Blocks until the file arrives. Failures are wrapped in ProcessException here,
                // while the receive loop only reports them.
                mobileDeviceFacade.ReceiveFile(localFileName, fileLength);
            }
            catch (Exception e)
            {
                throw ProcessException.FromException(e);
            }
        }

        // Releases the unmanaged resources and optionally releases the managed resources
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose mobile device facade
                if (mobileDeviceFacade != null)
                {
                    mobileDeviceFacade.Dispose();
                    mobileDeviceFacade = null;
                }
            }
        }

        // Gets a temporary file name
        string GetTemporaryFileName(string extension)
        {
            // The extension is lowercased and its dots removed, so ".PNG" gives "<temp
            // path><guid>.png". The GUID keeps concurrent files from colliding.
            return Path.GetTempPath() + Guid.NewGuid().ToString() + "." + extension.ToLower().Replace(".", string.Empty);
        }

        // Receives messages from a mobile device
        void ReceiveMobileDeviceMessages(string udid)
        {
            if (mobileDeviceFacade != null)
            {
                // Starts a new thread on every connect event. It runs until the facade reports
                // disconnection. As a background thread, it does not keep the process alive.
                new Thread(() =>
                {
                    // Set as background thread
                    Thread.CurrentThread.IsBackground = true;

                    // Loop as long as we are connected and not disposed
                    while (mobileDeviceFacade != null && mobileDeviceFacade.IsConnected())
                    {
                        try
                        {
                            // Receive all messages
                            string message = CommandFactory.ReplaceSmartWithStraight(mobileDeviceFacade.ReceiveMessage());
                            // Empty reads are skipped, and the loop polls again.
                            if (message.Length > 0)
                            {
                                // Notify command received
                                MessageReceived(new MessageReceivedEventArgs(message));

                                // Check if file should be received and printed
                                PrintCommandArgs args;
                                if (new CommandFactory().IsPrintCommand(message, out args))
                                {
                                    // Send OK response; this means we got the file transfer notice
                                    SendResponse(CommandResponse.CreateOKResponse(new PrintCommandResponseData()));

                                    // Get temporary file name
                                    string localFileName = GetTemporaryFileName(args.ImageType);

                                    // Receive file; blocks until all chunks are received or
                                    // the receive fails
                                    mobileDeviceFacade.ReceiveFile(localFileName, (uint)args.Length);

                                    // Notify file received, unless a failed receive left it short
                                    if (new FileInfo(localFileName).Length >= args.Length)
                                    {
                                        FileReceived(new FileReceivedEventArgs(localFileName));
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Every event starts with an empty handler, so it can be raised
                            // without subscribers. Errors are reported and the loop keeps running,
                            // so one bad message does not end it.
                            ErrorOccurred(new ErrorOccurredEventArgs(e.Message));
                        }

                        // Pause thread
                        Thread.Sleep(500);
                    }
                }).Start();
            }
        }

        // Sends a message to the mobile device
        public void SendMessage(string message)
        {
            // When there is no facade or no connection, the message is dropped without any error
            // being raised.
            if (mobileDeviceFacade != null && mobileDeviceFacade.IsConnected())
            {
                try
                {
                    // Send message
                    mobileDeviceFacade.SendMessage(message);
                }
                catch (Exception e)
                {
                    ErrorOccurred(new ErrorOccurredEventArgs(e.Message));
                }
            }
        }

        // Sends a response to the mobile device
        void SendResponse(CommandResponse response)
        {
            // Create response
            string responseMessage = JsonConvert.SerializeObject(response);

            // Send response
            SendMessage(responseMessage);
        }

        // Handles the device connected event
        void MobileDeviceFacade_DeviceConnected(DeviceConnectedEventArgs args)
        {
            if (mobileDeviceFacade != null)
            {
                try
                {
                    // Receive mobile messages
                    ReceiveMobileDeviceMessages(args.Udid);
                }
                catch (Exception e)
                {
                    ErrorOccurred(new ErrorOccurredEventArgs(e.Message));
                }
            }
        }

        // Handles the device connection error event
        void MobileDeviceFacade_DeviceConnectionError(DeviceConnectionErrorEventArgs args)
        {
            ErrorOccurred(new ErrorOccurredEventArgs("Device connection error"));
        }

        // Handles the device disconnected event
        void MobileDeviceFacade_DeviceDisconnected(DeviceDisconnectedEventArgs args)
        {
            // Disconnection is reported through ErrorOccurred. The receive loop ends on its next
            // IsConnected check.
            ErrorOccurred(new ErrorOccurredEventArgs("Device disconnected"));
        }

        // Handles the file chunk received event
        void MobileDeviceFacade_FileChunkReceived(MobileDeviceLibrary.FileChunkReceivedEventArgs args)
        {
            // Ignore event
        }

        // Handles the file received event
        void MobileDeviceFacade_FileReceived(MobileDeviceLibrary.FileReceivedEventArgs args)
        {
            // Send OK response; this means we got the file
            SendResponse(CommandResponse.CreateOKResponse(FileResponseData.FromArgs(args)));
        }

        // Handles the message receive error event
        void MobileDeviceFacade_MessageReceiveError(MessageReceiveErrorEventArgs args)
        {
            // Notify error
            ErrorOccurred(new ErrorOccurredEventArgs("Could not receive message: " + args.Message));
        }

        // Handles the message send error event
        void MobileDeviceFacade_MessageSendError(MessageSendErrorEventArgs args)
        {
            // Notify error
            ErrorOccurred(new ErrorOccurredEventArgs("Could not send message: " + args.Message));
        }
    }
}
