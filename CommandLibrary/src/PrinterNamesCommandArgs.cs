/*
 * Has no fields, yet FromMessage still requires a non-empty argument such as "{}".
 */
using Newtonsoft.Json;

namespace CommandLibrary
{
    public class PrinterNamesCommandArgs
    {
	}
}
