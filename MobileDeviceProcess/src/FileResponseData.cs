using CommandLibrary;
using MobileDeviceLibrary;
using Newtonsoft.Json;

namespace MobileDeviceProcess
{
    // Defines the response sent once a whole file has arrived; the app reads the size under "length"
    class FileResponseData : CommandResponseData
    {
        // Gets the number of bytes received
        [JsonProperty(PropertyName = "length")]
        public uint Length { get; private set; }

        // Creates the response data from the file received event arguments
        public static FileResponseData FromArgs(FileReceivedEventArgs args)
        {
            return new FileResponseData
            {
                Length = args.Length
            };
        }
    }
}
