/*
 * Exception type the device facade throws. FromException wraps any other exception, copying its
 * message and keeping the original as InnerException so the underlying cause stays reachable.
 */
using System;

namespace MobileDeviceLibrary
{
    public class MobileDeviceException : Exception
    {
        public MobileDeviceException()
            : base()
        {

        }

        public MobileDeviceException(string message)
            : base(message)
        {

        }

        public MobileDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        public static MobileDeviceException FromException(Exception e)
        {
            return new MobileDeviceException(e.Message, e);
        }
    }
}
