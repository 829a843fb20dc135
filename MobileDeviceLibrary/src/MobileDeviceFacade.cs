/*
 * Wraps libimobiledevice as one shared instance that keeps at most one device connection open on a
 * fixed port. CreateInstance loads the native libraries, binds the iDevice and lockdown APIs and
 * subscribes EventCallback to hot-plug events: an Add event calls Connect and a Remove event
 * closes the connection. Connect, CloseConnection, the transfer methods and EventCallback all
 * share the connection field, and whether it is null is what every connection check tests. The
 * transfer methods throw when not connected, but failures during a transfer raise MessageSendError
 * or MessageReceiveError instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace MobileDeviceLibrary
{
    public class MobileDeviceFacade : IMobileDeviceFacade, IDisposable
    {
        /// <summary>
        /// Size of the receive buffer and the most bytes requested per idevice_connection_receive
        /// call, so one ReceiveMessage returns at most this many bytes.
        /// </summary>
        public const uint MaximumLengthMessage = 1024;

        private const string ErrorConnectionDoesNotExist = "Not connected.";
        private const string ErrorConnectionExists = "Already connected.";
        private const string ErrorInstanceDoesNotExist = "An instance does not exist.";
        private const string ErrorInstanceExists = "An instance already exists.";
        private const string ErrorReceive = "Could not receive: {0}";
        private const string ErrorSend = "Could not send: {0}";

        /// <summary>
        /// Set only by CreateInstance and reset to null if its setup fails; Instance throws while
        /// it is null.
        /// </summary>
        private static MobileDeviceFacade instance;

        /// <summary>
        /// Held in a field so the delegate passed to idevice_event_subscribe stays referenced, and
        /// is not garbage collected, while native code can still call it.
        /// </summary>
        private iDeviceEventCallBack eventCallback = null;

        /// <summary>
        /// Device-side port passed to every idevice_connect call; set once by CreateInstance.
        /// </summary>
        private ushort port = 0;

        private IiDeviceApi deviceApi = null;

        private ILockdownApi lockdownApi = null;

        /// <summary>
        /// Handle from the latest Connect attempt; the old one is disposed before each new attempt
        /// replaces it.
        /// </summary>
        private iDeviceHandle deviceHandle = null;

        /// <summary>
        /// The single open connection; null means not connected, and IsConnected, CheckConnected
        /// and Connect all test only this field.
        /// </summary>
        private iDeviceConnectionHandle connection = null;

        /// <summary>
        /// Each event starts with a no-op handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event DeviceConnectedHandler DeviceConnected = (DeviceConnectedEventArgs e) => { };

        public event DeviceConnectionErrorHandler DeviceConnectionError = (DeviceConnectionErrorEventArgs e) => { };

        public event DeviceDisconnectedHandler DeviceDisconnected = (DeviceDisconnectedEventArgs e) => { };

        public event FileReceivedHandler FileReceived = (FileReceivedEventArgs e) => { };

        public event FileChunkReceivedHandler FileChunkReceived = (FileChunkReceivedEventArgs e) => { };

        public event MessageReceiveErrorHandler MessageReceiveError = (MessageReceiveErrorEventArgs e) => { };

        public event MessageSendErrorHandler MessageSendError = (MessageSendErrorEventArgs e) => { };

        /// <summary>
        /// Throws MobileDeviceException until CreateInstance has succeeded.
        /// </summary>
        public static MobileDeviceFacade Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new MobileDeviceException(MobileDeviceFacade.ErrorInstanceDoesNotExist);
                }
                return MobileDeviceFacade.instance;
            }
        }

        /**
         * Do not create new objects using the constructor.
         */
        protected MobileDeviceFacade()
        {

        }

        /// <summary>
        /// The finalizer only tries to close the connection; Dispose(bool) swallows any failure, so
        /// neither path throws.
        /// </summary>
        ~MobileDeviceFacade()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Connect(string udid)
        {
            // A second Connect while one is open does not throw; it only raises
            // DeviceConnectionError with the already-connected text.
            if (this.connection == null)
            {
                try
                {
                    // Disposes the handle from any earlier attempt before idevice_new overwrites
                    // the field, so at most one handle is held.
                    if (this.deviceHandle != null)
                    {
                        this.deviceHandle.Dispose();
                    }
                    iDeviceError r = this.deviceApi.idevice_new(out this.deviceHandle, udid);
                    r.ThrowOnError();

                    // Retries until idevice_connect succeeds, raising DeviceConnectionError with
                    // the error code for each failed try; the method returns only on success or
                    // when something throws.
                    do
                    {
                        r = this.deviceApi.idevice_connect(this.deviceHandle, this.port, out this.connection);
                        if (r != iDeviceError.Success)
                        {
                            this.DeviceConnectionError(new DeviceConnectionErrorEventArgs(r.ToString()));
                        }
                    }
                    while (r != iDeviceError.Success);
                }
                catch (Exception e)
                {
                    // Leaves the facade not connected, so a later Connect can try again; the
                    // exception's message goes to DeviceConnectionError instead of being thrown.
                    this.connection = null;
                    this.DeviceConnectionError(new DeviceConnectionErrorEventArgs(e.Message));
                }
            }
            else
            {
                this.DeviceConnectionError(new DeviceConnectionErrorEventArgs(MobileDeviceFacade.ErrorConnectionExists));
            }
        }
        
        public static MobileDeviceFacade CreateInstance(ushort port)
        {
            if (MobileDeviceFacade.instance == null)
            {
                try
                {
                    // Native libraries are loaded before LibiMobileDevice is touched below.
                    NativeLibraries.Load();
                    // The instance is stored before its fields are filled so the steps below go
                    // through it; the catch resets it, so a failed setup leaves CreateInstance
                    // callable again.
                    MobileDeviceFacade.instance = new MobileDeviceFacade();
                    MobileDeviceFacade.instance.deviceApi = LibiMobileDevice.Instance.iDevice;
                    MobileDeviceFacade.instance.lockdownApi = LibiMobileDevice.Instance.Lockdown;
                    MobileDeviceFacade.instance.deviceApi.idevice_set_debug_level(2);
                    MobileDeviceFacade.instance.port = port;
                    MobileDeviceFacade.instance.eventCallback = new iDeviceEventCallBack(MobileDeviceFacade.instance.EventCallback);
                    // Subscribing last means an early Add event, which calls Connect, finds
                    // deviceApi, lockdownApi and port already set.
                    MobileDeviceFacade.instance.deviceApi.idevice_event_subscribe(MobileDeviceFacade.instance.eventCallback, IntPtr.Zero);
                }
                catch (Exception e)
                {
                    MobileDeviceFacade.instance = null;
                    throw MobileDeviceException.FromException(e);
                }
            }
            else
            {
                throw new MobileDeviceException(MobileDeviceFacade.ErrorInstanceExists);
            }
            return MobileDeviceFacade.instance;
        }
        
        public void Disconnect()
        {
            // Unlike Dispose, this lets a close failure reach the caller as MobileDeviceException;
            // with no connection it does nothing.
            this.CloseConnection();
        }
        
        public string[] GetDeviceUDIDs()
        {
            ReadOnlyCollection<string> deviceUDIDs;
            int result = 0;
            try
            {
                iDeviceError r = this.deviceApi.idevice_get_device_list(out deviceUDIDs, ref result);
                // A NoDevice result or a device count of zero both yield an empty array rather
                // than null.
                if (r == iDeviceError.NoDevice || result == 0)
                {
                    return new string[0];
                }
                return deviceUDIDs.ToArray();
            }
            catch (Exception e)
            {
                throw MobileDeviceException.FromException(e);
            }
        }
        
        public string GetDeviceName(string udid)
        {
            string deviceName;
            iDeviceHandle deviceHandle = null;
            LockdownClientHandle lockdownClientHandle = null;
            // Uses its own short-lived device handle and lockdown client, so it works for any
            // attached udid and leaves the connection and deviceHandle fields untouched.
            try
            {
                // ThrowOnError turns each step's error code into an exception, so the first
                // failing step ends the try and is rethrown as MobileDeviceException.
                this.deviceApi.idevice_new(out deviceHandle, udid).ThrowOnError();

                this.lockdownApi.lockdownd_client_new_with_handshake(deviceHandle, out lockdownClientHandle, "").ThrowOnError();

                this.lockdownApi.lockdownd_get_device_name(lockdownClientHandle, out deviceName).ThrowOnError();
            }
            catch (Exception e)
            {
                throw MobileDeviceException.FromException(e);
            }
            finally
            {
                // Both handles are disposed whether or not a step failed; either may still be null
                // if an earlier step threw.
                if (deviceHandle != null)
                {
                    deviceHandle.Dispose();
                    deviceHandle = null;
                }
                if (lockdownClientHandle != null)
                {
                    lockdownClientHandle.Dispose();
                    lockdownClientHandle = null;
                }
            }
            return deviceName;
        }
        
        public bool IsConnected()
        {
            // Reflects only whether the connection field is set; it does not query the device.
            return this.connection != null;
        }

        /// <summary>
        /// Overwrites localFileName and keeps receiving until at least fileLength bytes have
        /// arrived. FileChunkReceived fires for each non-empty chunk and FileReceived fires at the
        /// end. Errors raise MessageReceiveError instead of being thrown, and end the receive.
        /// </summary>
        public void ReceiveFile(string localFileName, uint fileLength)
        {
            byte[] buffer = new byte[MaximumLengthMessage];
            uint bytesRead = 0;
            uint bytesReadTotal = 0;

            // Called outside the try, so a missing connection throws MobileDeviceException instead
            // of raising MessageReceiveError.
            this.CheckConnected();
            try
            {
                // FileMode.Create truncates an existing file, and the using block closes it on
                // every exit, including the early return.
                using (FileStream fileStream = new FileStream(localFileName, FileMode.Create, FileAccess.Write))
                {
                    // The do-while makes at least one receive even when fileLength is 0.
                    do
                    {
                        iDeviceError r = this.deviceApi.idevice_connection_receive(this.connection, buffer, MaximumLengthMessage, ref bytesRead);
                        if (r != iDeviceError.Success)
                        {
                            // A failed receive ends the file, which then stays short and is not
                            // reported as received.
                            this.MessageReceiveError(new MessageReceiveErrorEventArgs(string.Format(MobileDeviceFacade.ErrorReceive, r.ToString())));
                            return;
                        }
                        // Zero-byte receives write nothing, raise no event and simply loop again.
                        if (bytesRead != 0)
                        {
                            // Whole chunks are written, so the total can pass fileLength: with
                            // fileLength 1500 and two full 1024-byte reads, 2048 bytes are written
                            // and reported.
                            fileStream.Write(buffer, 0, (int)bytesRead);
                            bytesReadTotal += bytesRead;
                            this.FileChunkReceived(new FileChunkReceivedEventArgs(bytesRead, bytesReadTotal, fileLength));
                        }
                    }
                    while (bytesReadTotal < fileLength);

                    this.FileReceived(new FileReceivedEventArgs(bytesReadTotal));
                }
            }
            catch (Exception e)
            {
                this.MessageReceiveError(new MessageReceiveErrorEventArgs(string.Format(MobileDeviceFacade.ErrorReceive, e.Message)));
            }
        }

        public string ReceiveMessage()
        {
            byte[] buffer = new byte[MaximumLengthMessage];
            uint bytesRead = 0;

            StringBuilder stringBuilder = new StringBuilder();

            // As in ReceiveFile, a missing connection throws, while transfer failures only raise
            // MessageReceiveError.
            this.CheckConnected();
            try
            {
                // A single receive call of at most MaximumLengthMessage bytes; the method does not
                // loop for more.
                iDeviceError r = this.deviceApi.idevice_connection_receive(connection, buffer, MobileDeviceFacade.MaximumLengthMessage, ref bytesRead);
                if (r != iDeviceError.Success)
                {
                    this.MessageReceiveError(new MessageReceiveErrorEventArgs(string.Format(MobileDeviceFacade.ErrorReceive, r.ToString())));
                }
                else if (bytesRead != 0)
                {
                    // Copying to an array of exactly bytesRead bytes keeps unused buffer bytes out
                    // of the decoded string, e.g. 5 bytes read gives a 5-byte array.
                    byte[] finalBuffer = new byte[bytesRead];
                    Array.Copy(buffer, finalBuffer, bytesRead);
                    stringBuilder.Append(Encoding.UTF8.GetString(finalBuffer));    
                }
            }
            catch (Exception e)
            {
                this.MessageReceiveError(new MessageReceiveErrorEventArgs(string.Format(MobileDeviceFacade.ErrorReceive, e.Message)));
            }

            // Returns an empty string on error or when nothing was read, so the result alone does
            // not tell those cases apart.
            return stringBuilder.ToString();
        }

        public void SendMessage(string message)
        {
            this.CheckConnected();
            try
            {
                // Encoding.ASCII replaces characters outside ASCII with '?' before sending, while
                // ReceiveMessage decodes incoming bytes as UTF-8.
                byte[] messageData = Encoding.ASCII.GetBytes(message);
                uint bytesSent = 0;
                iDeviceError r = deviceApi.idevice_connection_send(this.connection, messageData, (uint)messageData.Length, ref bytesSent);

                // A failed send is reported through MessageSendError rather than thrown.
                if (r != iDeviceError.Success)
                {
                    this.MessageSendError(new MessageSendErrorEventArgs(string.Format(MobileDeviceFacade.ErrorSend, r.ToString())));
                }
            }
            catch (Exception e)
            {
                this.MessageSendError(new MessageSendErrorEventArgs(string.Format(MobileDeviceFacade.ErrorSend, e.Message)));
            }            
        }

        protected void Dispose(bool disposing)
        {
            // Both the disposing and finalizer paths do the same thing: close the connection and
            // discard any exception.
            try
            {
                this.CloseConnection();
            }
            catch (Exception)
            {
            }
        }

        private void CheckConnected()
        {
            // Guard used by the send and receive methods before their try blocks.
            if (this.connection == null)
            {
                throw new MobileDeviceException(MobileDeviceFacade.ErrorConnectionDoesNotExist);
            }
        }

        private void CloseConnection()
        {
            if (this.connection != null)
            {
                try
                {
                    // Close comes before Dispose; if either throws, connection stays set and the
                    // exception is rethrown wrapped.
                    this.connection.Close();
                    this.connection.Dispose();
                    connection = null;
                }
                catch (Exception e)
                {
                    throw MobileDeviceException.FromException(e);
                }
            }
        }
    
        private void EventCallback(ref iDeviceEvent devEvent, IntPtr data)
        {
            switch (devEvent.@event)
            {
                case iDeviceEventType.Add:
                    // Recording the state before Connect makes DeviceConnected fire only when this
                    // event turned no connection into one; an Add while connected leaves the
                    // connection alone and raises DeviceConnectionError through Connect.
                    bool wasConnected = this.IsConnected();
                    this.Connect(devEvent.udidString);
                    if (!wasConnected && this.IsConnected())
                    {
                        this.DeviceConnected(new DeviceConnectedEventArgs(devEvent.udidString));
                    }
                    break;
                case iDeviceEventType.Remove:
                    // Closes the current connection whatever udid was removed, and
                    // DeviceDisconnected fires even if none was open; a close failure is thrown
                    // from this callback as MobileDeviceException.
                    this.CloseConnection();
                    this.DeviceDisconnected(new DeviceDisconnectedEventArgs(devEvent.udidString));
                    break;
                default:
                    break;
            }
        }
    }
}
