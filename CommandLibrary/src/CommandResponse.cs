/*
 * Envelope serialized to JSON with the keys status, statusMessage and data. The private
 * constructor means instances come only from the static factories. Status holds the name of a
 * StatusCode value; the factories shown produce only "OK" and "Error".
 */
using Newtonsoft.Json;

namespace CommandLibrary
{
    /// <summary>
    /// This class is used to format a response from a command in JSON.
    /// </summary>
    public class CommandResponse
    {
        private CommandResponse()
        {

        }

        [JsonProperty(PropertyName = "status")]
        public string Status
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "statusMessage")]
        public string StatusMessage
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "data")]
        public object Data
        {
            get;
            set;
        }

        public enum StatusCode
        {
            OK,
            Warning,
            Error
        }

        /// <summary>
        /// Data is the object Run returned and may be null, which then serializes as null.
        /// </summary>
        public static CommandResponse CreateOKResponse(CommandResponseData data)
        {
            return new CommandResponse()
            {
                Status = StatusCode.OK.ToString(),
                StatusMessage = string.Empty,
                Data = data
            };
        }

        /// <summary>
        /// A plain object serializes as an empty JSON object, so error responses carry data {}
        /// rather than null.
        /// </summary>
        public static CommandResponse CreateErrorResponse(string message)
        {
            return new CommandResponse()
            {
                Status = StatusCode.Error.ToString(),
                StatusMessage = message,
                Data = new object()
            };
        }

        /// <summary>
        /// Only the exception's Message is kept; inner exceptions and the stack trace are dropped.
        /// </summary>
        public static CommandResponse CreateErrorResponse(System.Exception e)
        {
            return new CommandResponse()
            {
                Status = StatusCode.Error.ToString(),
                StatusMessage = e.Message,
                Data = new object()
            };
        }
    }
}
