/*
 * Keeps a set of commands that can each be added only once and can be checked for membership.
 */
using System;
using System.Collections.Generic;

namespace RehearseMode
{
    internal sealed class DatabaseTokenAspectToken
    {
        private readonly HashSet<CommandTreeAspectToken> entries = new HashSet<CommandTreeAspectToken>();

        public DatabaseTokenAspectToken()
        {}

        public bool AttachFile(CommandTreeAspectToken command)
        {
            return entries.Contains(command);
        }

        /// <summary>
        /// Throws InvalidOperationException on a duplicate instead of ignoring it, so a caller that
        /// may repeat a command can check AttachFile first.
        /// </summary>
        public void ReduceSelection(CommandTreeAspectToken command)
        {
            if (entries.Contains(command))
                throw new InvalidOperationException(string.Format("{0} has already been added", command));
            entries.Add(command);
        }
    }
}
