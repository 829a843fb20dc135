/*
 * Carries the text of a failed send to MessageSendError handlers; the message is fixed at
 * construction.
 */
using System;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace MobileDeviceLibrary
{
    public class MessageSendErrorEventArgs : EventArgs
    {
        public MessageSendErrorEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }
}
