/*
 * Event data that carries an optional FileCommand for a progress notification; the command is set
 * once at construction, exposed read-only, and may be null.
 */
namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using System;

    using NetworkTypes;

    public class CommandProgressEventArgs : EventArgs
    {
        private readonly FileCommand? cmd;

        public CommandProgressEventArgs(FileCommand? cmd)
        {
            this.cmd = cmd;
        }

        public FileCommand? Command
        {
            get
            {
                return this.cmd;
            }
        }
    }
}
