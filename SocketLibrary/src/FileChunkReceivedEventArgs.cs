/*
 * Event data for one received file chunk: its byte length, the running byte total received so far,
 * and the total length expected for the file.
 */
using System;

namespace SocketLibrary
{
    public class FileChunkReceivedEventArgs : EventArgs
    {
        public FileChunkReceivedEventArgs(int receivedLength, int totalReceivedLength, int totalLength)
        {
            ReceivedLength = receivedLength;
            TotalReceivedLength = totalReceivedLength;
            TotalLength = totalLength;
        }

        public int ReceivedLength { get; private set; }

        public int TotalReceivedLength { get; private set; }

        public int TotalLength { get; private set; }
    }
}
