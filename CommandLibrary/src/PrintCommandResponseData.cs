/*
 * Empty payload returned by PrintCommand; it has no serialized fields.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public class PrintCommandResponseData : CommandResponseData
    {
        public PrintCommandResponseData()
        {
        }
    }
}
