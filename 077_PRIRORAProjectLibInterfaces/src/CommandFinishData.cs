/*
 * Read-only record of how a command ended: its type, queue state, work phase and status, the
 * affected file path, a description and an error message.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib.Interfaces
{
    public class CommandFinishData
    {
        /// <summary>
        /// The path argument comes after status here but is stored first, and description fills
        /// CommandDescription; no argument is checked.
        /// </summary>
        public CommandFinishData(CommandType cmdType, CommandState state, WorkPhase phase, WorkStatus status, string path,
                                 string description, string errorMessage)
        {
            CmdType = cmdType;
            Path = path;
            State = state;
            Phase = phase;
            Status = status;
            CommandDescription = description;
            ErrorMessage = errorMessage;
        }

        public string Path { get; }
        public CommandType CmdType { get; }
        public CommandState State { get; }
        public WorkPhase Phase { get; }
        public WorkStatus Status { get; }

        public string CommandDescription { get; }
        public string ErrorMessage { get; }
    }
}
