/*
 * Two small response payloads copy the length figures from socket file events into objects that
 * Json.NET serializes under fixed lowercase names. Each type is filled only through its static
 * FromArgs, because its setters are private.
 */
using CommandLibrary;
using Newtonsoft.Json;
using SocketLibrary;

namespace PrintServer
{
    class FileResponseData : CommandResponseData
    {
        /// <summary>
        /// JsonProperty fixes the serialized key, so renaming the C# property does not change the
        /// JSON a client receives.
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public int Length { get; private set; }

        public static FileResponseData FromArgs(FileReceivedEventArgs args)
        {
            return new FileResponseData
            {
                Length = args.Length
            };
        }
    }

    class FileChunkResponseData : CommandResponseData
    {
        [JsonProperty(PropertyName = "receivedLength")]
        public int ReceivedLength { get; private set; }

        [JsonProperty(PropertyName = "totalReceivedLength")]
        public int TotalReceivedLength { get; private set; }

        [JsonProperty(PropertyName = "totalLength")]
        public int TotalLength { get; private set; }

        public static FileChunkResponseData FromArgs(FileChunkReceivedEventArgs args)
        {
            // The three counts are copied as they are from the chunk event, with no checks between
            // them.
            return new FileChunkResponseData
            {
                ReceivedLength = args.ReceivedLength,
                TotalReceivedLength = args.TotalReceivedLength,
                TotalLength = args.TotalLength
            };
        }
    }

}
