/*
 * Stores PRINT_FILE arguments, but Run ignores them and returns an empty payload.
 */
namespace CommandLibrary
{
    public class PrintFileCommand : Command
    {
        public const string Name = "PRINT_FILE";

        private readonly PrintFileCommandArgs args;

        public PrintFileCommand(PrintFileCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            return new PrintFileCommandResponseData() { };
        }
    }
}
