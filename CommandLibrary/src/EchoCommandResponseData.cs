/*
 * Payload for ECHO, emitted as data.message in the OK response.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class EchoCommandResponseData : CommandResponseData
    {
        [JsonProperty(PropertyName = "message")]
        public string Message
        {
            get;
            set;
        }
    }
}
