/*
 * Event argument types and handler delegates carry device and transfer notifications. Connection
 * and disconnection report a device's UDID string, while file transfer reports lengths as unsigned
 * 32-bit counts. Every property here has a private setter, so its value is fixed once the
 * constructor assigns it.
 */
using System;

namespace MobileDeviceLibrary
{
    public class DeviceConnectedEventArgs : EventArgs
    {
        public DeviceConnectedEventArgs(string udid)
        {
            Udid = udid;
        }
        public string Udid { get; private set; }
    }
    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public DeviceDisconnectedEventArgs(string udid)
        {
            Udid = udid;
        }
        public string Udid { get; private set; }
    }
    public class FileReceivedEventArgs : EventArgs
    {
        public FileReceivedEventArgs(uint length)
        {
            Length = length;
        }
        public uint Length { get; private set; }
    }
    /// <summary>
    /// Each notification carries three lengths: the chunk just handled, the running total received
    /// so far, and the overall total. Subscribers can therefore show progress without keeping their
    /// own count.
    /// </summary>
    public class FileChunkReceivedEventArgs : EventArgs
    {
        public FileChunkReceivedEventArgs(uint receivedLength, uint totalReceivedLength, uint totalLength)
        {
            ReceivedLength = receivedLength;
            TotalReceivedLength = totalReceivedLength;
            TotalLength = totalLength;
        }
        public uint ReceivedLength { get; private set; }
        public uint TotalReceivedLength { get; private set; }
        public uint TotalLength { get; private set; }
    }
    /// <summary>
    /// Unlike the standard EventHandler pattern, these delegates take only the argument object and
    /// no sender, so a handler shared by several sources cannot tell which one raised an event.
    /// </summary>
    public delegate void DeviceConnectedHandler(DeviceConnectedEventArgs args);
    public delegate void DeviceConnectionErrorHandler(DeviceConnectionErrorEventArgs args);
    public delegate void DeviceDisconnectedHandler(DeviceDisconnectedEventArgs args);
    public delegate void FileChunkReceivedHandler(FileChunkReceivedEventArgs args);
    public delegate void FileReceivedHandler(FileReceivedEventArgs args);
    public delegate void MessageReceiveErrorHandler(MessageReceiveErrorEventArgs args);
    public delegate void MessageSendErrorHandler(MessageSendErrorEventArgs args);
}
