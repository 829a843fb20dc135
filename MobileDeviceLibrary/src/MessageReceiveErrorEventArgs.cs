/*
 * Carries the text of a failed receive to MessageReceiveError handlers; the message is fixed at
 * construction.
 */
using System;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace MobileDeviceLibrary
{
    public class MessageReceiveErrorEventArgs : EventArgs
    {
        public MessageReceiveErrorEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }
}
