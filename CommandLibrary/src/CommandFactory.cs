/*
 * Turns a text message of the form NAME followed by a JSON argument into commands or argument
 * objects. ParseMessage splits the trimmed message at its first space into a name and an argument.
 * Names are compared case-insensitively with each command class's Name constant. ParseArgument
 * deserializes the argument with Json.NET into the matching args type. FromMessage builds ECHO,
 * PRINTER_NAMES, PRINTER_PAGE_SIZES and PRINTER_STATUS commands. PRINT and PRINT_FILE are
 * recognised only by IsPrintCommand and IsPrintFileCommand, which hand back parsed args rather
 * than a Command.
 */
using System;
using Newtonsoft.Json;

namespace CommandLibrary
{
    public class CommandFactory
    {
        #region Data
        private const string ErrorArgumentMissing = "Command requires argument.";
        private const string ErrorMessageEmpty = "Empty message.";
        private const string ErrorMessageInvalid = "Invalid command.";
        private const string ErrorMessageName = "Invalid command name \"{0}\".";
        #endregion

        #region Public methods
        /// <summary>
        /// Returns true with parsed args when the name is PRINT, otherwise false with args null. A
        /// PRINT name with no argument throws CommandException rather than returning false. The
        /// message must not be null, since ParseMessage trims it.
        /// </summary>
        public bool IsPrintCommand(string message, out PrintCommandArgs args)
        {
            Console.WriteLine("IsPrintCommand: " + message);

            bool isPrintCommand = false;

            args = null;

            string name;
            string argument;
            ParseMessage(message, out name, out argument);

            // Comparison ignores case, so "print {...}" and "Print {...}" both match.
            if (name.Equals(PrintCommand.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                args = ParseArgument<PrintCommandArgs>(argument);
                isPrintCommand = true;
            }

            return isPrintCommand;
        }

        public bool IsPrintFileCommand(string message, out PrintFileCommandArgs args)
        {
            Console.WriteLine("IsPrintFileCommand: " + message);

            bool isPrintFileCommand = false;

            args = null;

            string name;
            string argument;
            ParseMessage(message, out name, out argument);

            // Same pattern as IsPrintCommand, matched against PRINT_FILE.
            if (name.Equals(PrintFileCommand.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                args = ParseArgument<PrintFileCommandArgs>(argument);
                isPrintFileCommand = true;
            }

            return isPrintFileCommand;
        }

        public Command FromMessage(string message)
        {
            // Only null and empty are rejected here. A whitespace-only message trims to an empty
            // name and ends in the invalid-name error below.
            if (string.IsNullOrEmpty(message))
            {
                throw new CommandException(ErrorMessageEmpty);
            }
            else
            {
                Console.WriteLine("FromMesage: " + message);

                Command command = null;

                string name;
                string argument;
                ParseMessage(message, out name, out argument);

                // Every matched command requires a non-empty argument, so even commands whose args
                // classes have no fields need at least "{}".
                if (name.Equals(EchoCommand.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    command = new EchoCommand(ParseArgument<EchoCommandArgs>(argument));
                }
                else if (name.Equals(PrinterNamesCommand.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    command = new PrinterNamesCommand(ParseArgument<PrinterNamesCommandArgs>(argument));
                }
                else if (name.Equals(PrinterPageSizesCommand.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    command = new PrinterPageSizesCommand(ParseArgument<PrinterPageSizesCommandArgs>(argument));
                }
                else if (name.Equals(PrinterStatusCommand.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    command = new PrinterStatusCommand(ParseArgument<PrinterStatusCommandArgs>(argument));
                }
                else
                {
                    // Reached for unknown names and also for PRINT and PRINT_FILE, which this
                    // method does not build.
                    throw new CommandException(string.Format(ErrorMessageName, name));
                }
                
                return command;
            }
        }

        /// <summary>
        /// Replaces the smart quotes and brackets with straight ones.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ReplaceSmartWithStraight(string s)
        {
            // Each substitution is guarded by IndexOf, so Replace runs only when the character is
            // present. The steps run in the order written, and s must not be null.
            string result = s;
            //0x2013 U+2013 – EN DASH
            //— EM DASH U+2014 
            //― HORIZONTAL BAR U+2015
            if (result.IndexOf('–') > -1) result = result.Replace('–', '-');
            if (result.IndexOf('—') > -1) result = result.Replace('—', '-');
            if (result.IndexOf('―') > -1) result = result.Replace('―', '-');

            //‗ DOUBLE LOW LINE U+2017
            if (result.IndexOf('‗') > -1) result = result.Replace('‗', '_');

            //‘ LEFT SINGLE QUOTATION MARK U+2018
            //’ RIGHT SINGLE QUOTATION MARK U+2019 
            //‚ SINGLE LOW-9 QUOTATION MARK U+201A
            //‛ SINGLE HIGH-REVERSED-9 QUOTATION MARK U+201B
            if (result.IndexOf('‘') > -1) result = result.Replace('‘', '\'');
            if (result.IndexOf('’') > -1) result = result.Replace('’', '\'');
            // The low single quote becomes a comma, not an apostrophe.
            if (result.IndexOf('‚') > -1) result = result.Replace('‚', ',');
            if (result.IndexOf('‛') > -1) result = result.Replace('‛', '\'');

            // “ LEFT DOUBLE QUOTATION MARK U+201C
            // ” RIGHT DOUBLE QUOTATION MARK U+201D
            // „ DOUBLE LOW-9 QUOTATION MARK U+201E
            if (result.IndexOf('“') > -1) result = result.Replace('“', '"');
            if (result.IndexOf('”') > -1) result = result.Replace('”', '"');
            if (result.IndexOf('„') > -1) result = result.Replace('„', '"');

            // …(U + 2026, HORIZONTAL ELLIPSIS)
            if (result.IndexOf('…') > -1) result = result.Replace("…", "...");

            // Maths
            if (result.IndexOf('′') > -1) result = result.Replace('′', '\'');
            if (result.IndexOf('″') > -1) result = result.Replace('″', '"');

            // Random
            if (result.IndexOf('â') > -1) result = result.Replace("â", string.Empty);
            if (result.IndexOf('œ') > -1) result = result.Replace("œ", string.Empty);
            if (result.IndexOf('€') > -1) result = result.Replace('€', '\"');
            if (result.IndexOf('\u009D') > -1) result = result.Replace('\u009D', ' ');

            return result;
        }
        #endregion

        #region Non-public methods
        /// <summary>
        /// A null or empty argument throws ErrorArgumentMissing. Json.NET errors are rethrown
        /// through CommandException.FromException. The literal text "null" deserializes to null
        /// without error, leaving the command with null args.
        /// </summary>
        private T ParseArgument<T>(string argument)
        {
            if (!string.IsNullOrEmpty(argument))
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(argument);
                }
                catch (Exception e)
                {
                    throw CommandException.FromException(e);
                }
            }
            else
            {
                throw new CommandException(ErrorArgumentMissing);
            }
        }

        /// <summary>
        /// Example: "  ECHO   {\"message\":\"hi\"} " trims to "ECHO   {...}", the first space is at
        /// index 4, name is "ECHO" and the argument trims to "{\"message\":\"hi\"}". Only a space
        /// character splits, so "ECHO\t{}" becomes a single name with an empty argument.
        /// </summary>
        private void ParseMessage(string message, out string name, out string argument)
        {
            string theMessage = message.Trim();
            int firstSpace = theMessage.IndexOf(' ');

            if (firstSpace >= 0)
            {
                name = theMessage.Substring(0, firstSpace).Trim();
                argument = firstSpace < theMessage.Length - 1 ? theMessage.Substring(firstSpace + 1).Trim() : string.Empty;
            }
            else
            {
                name = theMessage.Trim();
                argument = string.Empty;
            }
        }
        #endregion
    }
}
