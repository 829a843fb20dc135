/*
 * Json.NET can set the private setter because the property is marked with JsonProperty.
 */
using Newtonsoft.Json;

namespace CommandLibrary
{
    public class EchoCommandArgs
    {
        [JsonProperty(PropertyName = "message")]
        public string Message
        {
            get;
            private set;
        }
    }
}
