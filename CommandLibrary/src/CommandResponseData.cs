/*
 * Abstract base for the payload that Command.Run returns and the OK response carries.
 */
using Newtonsoft.Json;
using PrintLibrary;

namespace CommandLibrary
{
    public abstract class CommandResponseData
    {
        protected CommandResponseData()
        {
        }
    }
}
