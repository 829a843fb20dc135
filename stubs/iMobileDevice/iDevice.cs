// Stand-in for imobiledevice-net (not served by the registry) and for the iPhone, a device that
// isn't here: only the members that MobileDeviceLibrary calls. The attached devices are named by
// the environment variable IMOBILEDEVICE_DEVICES ("udid=name;udid=name"); a connection to a device
// port is a TCP connection to that port on 127.0.0.1, as usbmuxd forwards it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace iMobileDevice
{
    public static class NativeLibraries
    {
        /// <summary>
        /// Nothing native to load in the stand-in.
        /// </summary>
        public static void Load()
        {
        }
    }

    public class LibiMobileDevice
    {
        public static LibiMobileDevice Instance { get; } = new LibiMobileDevice();

        public IiDeviceApi iDevice { get; } = new iDeviceApi();

        public ILockdownApi Lockdown { get; } = new LockdownApi();
    }

    /// <summary>
    /// The devices named by the setting, by udid.
    /// </summary>
    internal static class Devices
    {
        public const string Variable = "IMOBILEDEVICE_DEVICES";

        public static Dictionary<string, string> Read()
        {
            return (Environment.GetEnvironmentVariable(Variable) ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : pair[0].Trim());
        }
    }
}

namespace iMobileDevice.iDevice
{
    public enum iDeviceError
    {
        Success = 0,
        InvalidArg = -1,
        UnknownError = -2,
        NoDevice = -3
    }

    public enum iDeviceEventType
    {
        Add = 1,
        Remove = 2
    }

    public struct iDeviceEvent
    {
        public iDeviceEventType @event;
        public string udidString;
    }

    public delegate void iDeviceEventCallBack(ref iDeviceEvent e, IntPtr userData);

    public class iDeviceException : Exception
    {
        public iDeviceException(iDeviceError error)
            : base($"The device call failed: {error}")
        {
        }
    }

    public static class iDeviceErrorExtensions
    {
        public static void ThrowOnError(this iDeviceError error)
        {
            if (error != iDeviceError.Success)
            {
                throw new iDeviceException(error);
            }
        }
    }

    public class iDeviceHandle : IDisposable
    {
        internal iDeviceHandle(string udid)
        {
            Udid = udid;
        }

        internal string Udid { get; private set; }

        /// <summary>
        /// Frees nothing, whereas the library's handle frees the native device handle when it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A TCP connection to the device port on 127.0.0.1.
    /// </summary>
    public class iDeviceConnectionHandle : IDisposable
    {
        internal iDeviceConnectionHandle(string udid, TcpClient client)
        {
            Udid = udid;
            Client = client;
        }

        internal string Udid { get; private set; }

        internal TcpClient Client { get; private set; }

        internal bool Removed { get; set; }

        public void Close()
        {
            Client.Close();
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }

    public interface IiDeviceApi
    {
        iDeviceError idevice_connect(iDeviceHandle device, ushort port, out iDeviceConnectionHandle connection);

        iDeviceError idevice_connection_receive(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint recvBytes);

        iDeviceError idevice_connection_send(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint sentBytes);

        iDeviceError idevice_event_subscribe(iDeviceEventCallBack callback, IntPtr userData);

        iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count);

        iDeviceError idevice_new(out iDeviceHandle device, string udid);

        void idevice_set_debug_level(int level);
    }

    internal class iDeviceApi : IiDeviceApi
    {
        private iDeviceEventCallBack callback;
        private IntPtr userData;

        /// <summary>
        /// A refused connection is reported after a short wait, so a caller that retries at once
        /// does not spin.
        /// </summary>
        public iDeviceError idevice_connect(iDeviceHandle device, ushort port, out iDeviceConnectionHandle connection)
        {
            connection = null;
            try
            {
                connection = new iDeviceConnectionHandle(device.Udid, new TcpClient("127.0.0.1", port));
                return iDeviceError.Success;
            }
            catch (SocketException)
            {
                Thread.Sleep(500);
                return iDeviceError.UnknownError;
            }
        }

        /// <summary>
        /// Blocks until bytes arrive. When the peer closes the connection, it reports an error and
        /// raises Remove for the device.
        /// </summary>
        public iDeviceError idevice_connection_receive(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint recvBytes)
        {
            int count;
            try
            {
                count = connection.Client.GetStream().Read(data, 0, (int)len);
            }
            catch (IOException)
            {
                count = 0;
            }
            recvBytes = (uint)count;
            if (count > 0)
            {
                return iDeviceError.Success;
            }
            if (!connection.Removed)
            {
                connection.Removed = true;
                Raise(iDeviceEventType.Remove, connection.Udid);
            }
            return iDeviceError.UnknownError;
        }

        /// <summary>
        /// Writes every byte and sets sentBytes to len. A broken connection throws an IOException
        /// out of this call, whereas libimobiledevice reports failures as an iDeviceError and may
        /// send fewer bytes than asked.
        /// </summary>
        public iDeviceError idevice_connection_send(iDeviceConnectionHandle connection, byte[] data, uint len, ref uint sentBytes)
        {
            connection.Client.GetStream().Write(data, 0, (int)len);
            sentBytes = len;
            return iDeviceError.Success;
        }

        /// <summary>
        /// Raises Add for each device of the setting, on a background thread, shortly after the
        /// call returns, as usbmuxd reports the attached devices.
        /// </summary>
        public iDeviceError idevice_event_subscribe(iDeviceEventCallBack callback, IntPtr userData)
        {
            this.callback = callback;
            this.userData = userData;
            new Thread(() =>
            {
                Thread.Sleep(200);
                foreach (string udid in Devices.Read().Keys)
                {
                    Raise(iDeviceEventType.Add, udid);
                }
            }) { IsBackground = true }.Start();
            return iDeviceError.Success;
        }

        public iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count)
        {
            devices = Devices.Read().Keys.ToList().AsReadOnly();
            count = devices.Count;
            return count > 0 ? iDeviceError.Success : iDeviceError.NoDevice;
        }

        public iDeviceError idevice_new(out iDeviceHandle device, string udid)
        {
            device = Devices.Read().ContainsKey(udid) ? new iDeviceHandle(udid) : null;
            return device != null ? iDeviceError.Success : iDeviceError.NoDevice;
        }

        /// <summary>
        /// Ignores the level, unlike the library, which sets libimobiledevice's debug output level.
        /// </summary>
        public void idevice_set_debug_level(int level)
        {
        }

        private void Raise(iDeviceEventType type, string udid)
        {
            var deviceEvent = new iDeviceEvent { @event = type, udidString = udid };
            callback?.Invoke(ref deviceEvent, userData);
        }
    }
}

namespace iMobileDevice.Lockdown
{
    public enum LockdownError
    {
        Success = 0,
        InvalidArg = -1
    }

    public class LockdownException : Exception
    {
        public LockdownException(LockdownError error)
            : base($"The lockdown call failed: {error}")
        {
        }
    }

    public static class LockdownErrorExtensions
    {
        public static void ThrowOnError(this LockdownError error)
        {
            if (error != LockdownError.Success)
            {
                throw new LockdownException(error);
            }
        }
    }

    public class LockdownClientHandle : IDisposable
    {
        internal LockdownClientHandle(string udid)
        {
            Udid = udid;
        }

        internal string Udid { get; private set; }

        /// <summary>
        /// Frees nothing, unlike the library's handle, which closes the lockdown client.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface ILockdownApi
    {
        LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label);

        LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName);
    }

    internal class LockdownApi : ILockdownApi
    {
        /// <summary>
        /// The label is ignored and nothing is contacted: any device handle that is not null
        /// succeeds. The library's call connects to lockdownd on the device and performs its
        /// handshake.
        /// </summary>
        public LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label)
        {
            client = device == null ? null : new LockdownClientHandle(device.Udid);
            return client != null ? LockdownError.Success : LockdownError.InvalidArg;
        }

        /// <summary>
        /// The device's name from the setting.
        /// </summary>
        public LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName)
        {
            deviceName = null;
            return client != null && Devices.Read().TryGetValue(client.Udid, out deviceName) ? LockdownError.Success : LockdownError.InvalidArg;
        }
    }
}
