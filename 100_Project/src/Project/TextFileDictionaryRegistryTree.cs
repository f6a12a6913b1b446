using System;

namespace Project
{
    /// <summary>
    /// Container class for use with events that fire when a server command changes state.
    /// </summary>
    public class TextFileDictionaryRegistryTree : EventArgs
    {
        /// <summary>
        /// Keeps a reference to the given data without copying it, so later changes to that object
        /// show through Data.
        /// </summary>
        public TextFileDictionaryRegistryTree(GroupStackRegistryTree data)
        {
            Data = data;
        }

        /// <summary>
        /// Contains the most up to date data about a given server command.
        /// </summary>
        public GroupStackRegistryTree Data { get; private set; }

        /// <summary>
        /// Throws if Data is null.
        /// </summary>
        public override string ToString()
        {
            return Data.ToString();
        }
    }
}
