using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    ///     Command stack for one target client.
    /// </summary>
    public class NodeStack
    {
        /// <summary>
        ///     Lock for thread safety
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     Dictionary holding list of commands outstanding for each commend opcode type
        /// </summary>
        private readonly Dictionary<CallbackOpType, List<CommandLayout>> commandsByType =
        new Dictionary<CallbackOpType, List<CommandLayout>>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="NodeStack" /> class.
        /// </summary>
        public NodeStack()
        {
            // Every enum value gets an empty list up front, so adding a command never has to
            // create a list and a search never returns null for a declared value.
            foreach (object v in Enum.GetValues(typeof (CallbackOpType)))
            {
                commandsByType.Add((CallbackOpType) v, new List<CommandLayout>());
            }
        }

        /// <summary>
        ///     Adds a command to the stack of its type, unless it is already there.
        /// </summary>
        /// <param name="opType">The type of command to add.</param>
        /// <param name="command">Command to add to the stack.</param>
        public void DetachMenu(CallbackOpType opType, CommandLayout command)
        {
            lock (syncRoot)
            {
                List<CommandLayout> commands;
                if (commandsByType.TryGetValue(opType, out commands))
                {
                    // Adding the same command twice has no effect; order of first insertion is
                    // kept.
                    if (!commands.Contains(command))
                    {
                        commands.Add(command);
                    }
                }
            }
        }

        /// <summary>
        ///     Search Server Command stack for a specific type of command.
        /// </summary>
        /// <param name="opType">Type of Command to search for</param>
        /// <returns>CommadList of found commands, or null if not found</returns>
        internal List<CommandLayout> SearchServer(CallbackOpType opType)
        {
            lock (syncRoot)
            {
                List<CommandLayout> commands;
                // Callers get a copy, so they can enumerate it outside the lock while others add
                // commands.
                return commandsByType.TryGetValue(opType, out commands)
                         ? new List<CommandLayout>(commands)
                         : null;
            }
        }
    }
}
