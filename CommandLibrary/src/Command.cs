/*
 * Runs a command's work on a background thread and reports the outcome through a static event
 * instead of a return value. Execute starts a thread that calls ExecuteCommand. ExecuteCommand
 * calls the subclass's Run and raises CommandExecuted with an OK response wrapping the returned
 * data, or with an error response built from any exception Run throws. The event is static, so
 * each handler receives results from every command instance. Each instance can execute only once,
 * because the thread field is never cleared.
 */
using System;
using System.Threading;

namespace CommandLibrary
{
    /// <summary>
    /// Base class for commands to execute.
    /// </summary>
    public abstract class Command
    {
        #region Data
        protected const string ErrorArgumentsInvalid = "Invalid arguments";

        private const string ErrorExecution = "Command execution failed: {0}";
        private const string ErrorExecuting = "Already executing";

        /// <summary>
        /// Stays set after the first Execute, even after the run finishes, so any later Execute on
        /// the same instance throws the "Already executing" error.
        /// </summary>
        private Thread thread = null;
        #endregion

        #region Public methods
        public void Execute()
        {
            if (thread == null)
            {
                try
                {
                    thread = new Thread(ExecuteCommand);
                    // A background thread does not keep the process alive, so a command still
                    // running at process exit is cut off and raises no event.
                    thread.IsBackground = true;
                    thread.Start();
                }
                catch (CommandException)
                {
                    // CommandExceptions pass through unchanged; any other failure while creating
                    // or starting the thread is wrapped, with its message inserted into
                    // ErrorExecution.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new CommandException(string.Format(ErrorExecution, ex.Message));
                }
            }
            else
            {
                throw new CommandException(ErrorExecuting);
            }
        }

        /// <summary>
        /// Starting with an empty delegate means the event can be raised with no subscribers
        /// without a null check.
        /// </summary>
        public static event CommandExecutedHandler CommandExecuted = delegate (CommandExecutedEventArgs d) { };
        #endregion

        #region Non-public methods
        protected void ExecuteCommand()
        {
            try
            {
                // Runs on the worker thread, so exceptions from Run never reach Execute's caller;
                // they arrive only as an error response in the event.
                CommandResponseData data = Run();

                CommandExecuted(new CommandExecutedEventArgs(CommandResponse.CreateOKResponse(data)));
            }
            catch (Exception ex)
            {
                CommandExecuted(new CommandExecutedEventArgs(CommandResponse.CreateErrorResponse(ex)));
            }
        }

        protected abstract CommandResponseData Run();
        #endregion

        #region Public types
        public class CommandExecutedEventArgs : EventArgs
        {
            public CommandExecutedEventArgs(CommandResponse commandResponse)
            {
                CommandResponse = commandResponse;
            }

            public CommandResponse CommandResponse { get; private set; }
        }
        public delegate void CommandExecutedHandler(CommandExecutedEventArgs args);
        #endregion
    }
}
