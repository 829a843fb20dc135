/*
 * A disposable device facade lists device UDIDs and names, connects to one device by UDID,
 * exchanges string messages and receives files. It reports connection, transfer and message errors
 * through the handler-typed events.
 */
using System;

namespace MobileDeviceLibrary
{
    public interface IMobileDeviceFacade : IDisposable
    {
        event DeviceConnectedHandler DeviceConnected;
        event DeviceConnectionErrorHandler DeviceConnectionError;
        event DeviceDisconnectedHandler DeviceDisconnected;
        event FileReceivedHandler FileReceived;
        event FileChunkReceivedHandler FileChunkReceived;
        event MessageReceiveErrorHandler MessageReceiveError;
        event MessageSendErrorHandler MessageSendError;

        void Connect(string udid);
        void Disconnect();
        string[] GetDeviceUDIDs();
        string GetDeviceName(string udid);
        bool IsConnected();
        /// <summary>
        /// fileLength is a uint, the same type as the lengths reported by the file events.
        /// </summary>
        void ReceiveFile(string localFileName, uint fileLength);
        string ReceiveMessage();
        void SendMessage(string message);
    }
}
