/*
 * Keeps PRINT arguments, but Run returns an empty PrintCommandResponseData without reading them.
 */
namespace CommandLibrary
{
    public class PrintCommand : Command
    {
        public const string Name = "PRINT";

        private readonly PrintCommandArgs args;

        public PrintCommand(PrintCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            return new PrintCommandResponseData() { };
        }
    }
}
