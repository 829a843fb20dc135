/*
 * Returns its argument's message text unchanged as response data.
 */
namespace CommandLibrary
{
    public class EchoCommand : Command
    {
        public const string Name = "ECHO";

        private readonly EchoCommandArgs args;

        public EchoCommand(EchoCommandArgs args)
        {
            this.args = args;
        }

        protected override CommandResponseData Run()
        {
            // Null args, for example from the argument "null", throw here and surface as an error
            // response.
            return new EchoCommandResponseData() { Message = args.Message };
        }
    }
}
