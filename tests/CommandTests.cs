/*
 * Drives the command layer end to end: each message goes through CommandFactory.FromMessage, the
 * resulting Command is executed, and the static CommandExecuted event delivers the response. That
 * response is serialized and parsed back as a JObject. The tests check the OK responses of the
 * echo and printer queries and the exception messages for malformed input. They also cover the
 * parsing of print arguments and their copy into file-print arguments, smart-character
 * replacement, and the slideshow file-name rule. The printer queries use the first installed
 * printer, so at least one printer must be installed.
 */
using System;
using System.Threading;
using CommandLibrary;
using Newtonsoft.Json.Linq;
using PrintLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The command service as MainController joins it: FromMessage, Execute, then the response of
    /// CommandExecuted serialized with JsonConvert.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Read once, when the class is first used; if no printer is installed, the index throws
        /// inside the type initializer and every test in the class fails.
        /// </summary>
        private static readonly string Printer = new PrinterManager().GetInstalledNames()[0];

        /// <summary>
        /// Executes one message and returns its response, waiting up to 20 seconds for
        /// CommandExecuted to fire.
        /// </summary>
        private static JObject Run(string message)
        {
            Command command = new CommandFactory().FromMessage(message);
            JObject response = null;
            using (var executed = new ManualResetEventSlim())
            {
                // The handler is attached before Execute runs, so a response raised during Execute
                // itself is not missed.
                Command.CommandExecutedHandler handler = args =>
                {
                    // A JsonConvert round trip gives the same field names a client receives, such
                    // as status, statusMessage and data.
                    response = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(args.CommandResponse));
                    executed.Set();
                };
                // CommandExecuted is static, so this handler would also catch responses from any
                // other command executing at the same moment.
                Command.CommandExecuted += handler;
                try
                {
                    command.Execute();
                    Assert.True(executed.Wait(TimeSpan.FromSeconds(20)));
                }
                finally
                {
                    // Removed in finally, so a failed wait does not leave a handler that fires
                    // into later tests.
                    Command.CommandExecuted -= handler;
                }
            }
            return response;
        }

        [Fact]
        public void CommandsAnswerOkWithTheirData()
        {
            JObject echo = Run("ECHO {\"message\":\"hi\"}");
            Assert.Equal("OK", (string)echo["status"]);
            Assert.Equal("hi", (string)echo["data"]["message"]);

            JObject names = Run("PRINTER_NAMES {}");
            Assert.Equal("OK", (string)names["status"]);
            Assert.Contains(Printer, names["data"]["names"].ToObject<string[]>());
            // The reported default printer must be one of the listed names.
            Assert.Contains((string)names["data"]["defaultPrinter"], names["data"]["names"].ToObject<string[]>());

            JObject sizes = Run("PRINTER_PAGE_SIZES {\"printerName\":\"" + Printer + "\"}");
            Assert.Equal("OK", (string)sizes["status"]);
            Assert.Contains("A4", sizes["data"]["sizes"].ToObject<string[]>());

            // The lower-case command name is accepted as well.
            JObject status = Run("printer_status {\"printerName\":\"" + Printer + "\"}");
            Assert.Equal("OK", (string)status["status"]);
            // The status object carries the printer's name under FullName.
            Assert.Equal(Printer, (string)status["data"]["status"]["FullName"]);
        }

        [Fact]
        public void BadMessagesAndFailuresGiveTheirErrors()
        {
            var factory = new CommandFactory();
            // PRINT is not built by FromMessage; print messages are recognised through
            // IsPrintCommand instead, as the later test shows.
            Assert.Equal("Invalid command name \"NOPE\".", Assert.Throws<CommandException>(() => factory.FromMessage("NOPE {}")).Message);
            Assert.Equal("Invalid command name \"PRINT\".", Assert.Throws<CommandException>(() => factory.FromMessage("PRINT {}")).Message);
            Assert.Equal("Empty message.", Assert.Throws<CommandException>(() => factory.FromMessage("")).Message);
            // A command name with no JSON argument after it is rejected.
            Assert.Equal("Command requires argument.", Assert.Throws<CommandException>(() => factory.FromMessage("PRINTER_NAMES")).Message);
            // Malformed JSON surfaces as a CommandException whose inner exception is the
            // JsonReaderException.
            Assert.IsType<Newtonsoft.Json.JsonReaderException>(Assert.Throws<CommandException>(() => factory.FromMessage("ECHO {nope")).InnerException);

            // A failure during execution does not throw: it comes back as an Error response whose
            // message names the printer and whose data is empty.
            JObject status = Run("PRINTER_STATUS {\"printerName\":\"NoSuchPrinter\"}");
            Assert.Equal("Error", (string)status["status"]);
            Assert.Contains("NoSuchPrinter", (string)status["statusMessage"]);
            Assert.Empty(status["data"]);

            // The first Execute is not waited for, so the second call comes while it still counts
            // as running.
            Command command = factory.FromMessage("ECHO {}");
            command.Execute();
            Assert.Equal("Already executing", Assert.Throws<CommandException>(() => command.Execute()).Message);
        }

        [Fact]
        public void PrintCommandsAreRecognisedAndCarriedOver()
        {
            var factory = new CommandFactory();
            PrintCommandArgs print;
            // A leading space and a lower-case name are accepted; JSON fields map onto
            // PrintCommandArgs, for example copies 2 to CopiesCount and margins.left 5 to
            // Margin.Left.
            Assert.True(factory.IsPrintCommand(" print {\"copies\":2,\"length\":10,\"imageType\":\"png\",\"printerName\":\"P\",\"pageSize\":\"A4\",\"margins\":{\"left\":5,\"top\":4},\"border\":{\"width\":3},\"isPrintable\":true,\"showSlideshow\":true,\"print\":true,\"eventName\":\"E1\"}", out print));
            Assert.Equal(2, print.CopiesCount);
            Assert.Equal(5, print.Margin.Left);
            // FromPrintCommandArgs carries every print setting over and adds the saved file's
            // name.
            PrintFileCommandArgs printFile = PrintFileCommandArgs.FromPrintCommandArgs(print, "/tmp/a.png");
            Assert.Equal("/tmp/a.png", printFile.FileName);
            // Compared as one array: copies 2, printer P, page A4, top margin 4, border width 3,
            // and both flags true.
            Assert.Equal(new object[] { 2, "P", "A4", 4, 3, true, true }, new object[] { printFile.CopiesCount, printFile.PrinterName, printFile.PageSize, printFile.Margin.Top, printFile.Border.Width, printFile.IsPrintable, printFile.ShowSlideshow });
            Assert.Equal("E1", printFile.EventName);
            Assert.True(printFile.Print);

            PrintFileCommandArgs parsed;
            // Prefixing the serialized file-print arguments with PRINT_FILE gives a message that
            // IsPrintFileCommand accepts, so the pair round-trips.
            Assert.True(factory.IsPrintFileCommand("PRINT_FILE " + Newtonsoft.Json.JsonConvert.SerializeObject(printFile), out parsed));
            // Both recognisers return false for an ECHO message.
            Assert.False(factory.IsPrintFileCommand("ECHO {}", out parsed));
            Assert.False(factory.IsPrintCommand("ECHO {}", out print));
        }

        [Fact]
        public void SmartCharactersBecomeStraight()
        {
            // Each curly quote, dash, low mark, ellipsis and prime becomes the straight character
            // at the same position in the expected string.
            Assert.Equal("'a' \"b\" - - - _ , ... ' \" \" x", CommandFactory.ReplaceSmartWithStraight("‘a’ “b” – — ― ‗ ‚ … ′ ″ „ âœx"));
            Assert.Equal("\" ", CommandFactory.ReplaceSmartWithStraight("€\u009D"));
        }

        [Fact]
        public void SlideshowFileNamesFollowTheirRule()
        {
            // The name needs three dash-separated parts with a one-character middle part: 1
            // passes, while 10 or a missing third part fails.
            Assert.True(SlideshowFileInfo.IsSlideshowFileName("E12-1-003.jpg"));
            Assert.False(SlideshowFileInfo.IsSlideshowFileName("E12-10-003.jpg"));
            Assert.False(SlideshowFileInfo.IsSlideshowFileName("E12-1.jpg"));

            SlideshowFileInfo usable = SlideshowFileInfo.FromFileName("E12-1-003.jpg");
            // ToString reports the event id and the usable flag.
            Assert.Equal("EventID: E12, SlideshowUsable: True", usable.ToString());
            Assert.Equal("E12-1-003.jpg", usable.FileName);
            // The middle part decides SlideshowUsable: 1 gives true and 0 gives false; a name
            // without parts yields false rather than throwing.
            Assert.False(SlideshowFileInfo.FromFileName("E12-0-003.jpg").SlideshowUsable);
            Assert.False(SlideshowFileInfo.FromFileName("E12.jpg").SlideshowUsable);
        }
    }
}
