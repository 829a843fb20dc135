/*
 * Carries the text of a connection failure to DeviceConnectionError handlers; the message is set
 * once, in the constructor.
 */
using System;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace MobileDeviceLibrary
{
    public class DeviceConnectionErrorEventArgs : EventArgs
    {
        public DeviceConnectionErrorEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }
}
