/*
 * Event data for a finished file transfer: the local file name written and the number of bytes
 * received into it.
 */
using System;

namespace SocketLibrary
{
    public class FileReceivedEventArgs : EventArgs
    {
        public FileReceivedEventArgs(string fileName, int length)
        {
            FileName = fileName;
            Length = length;
        }

        public string FileName { get; private set; }

        public int Length { get; private set; }
    }
}
