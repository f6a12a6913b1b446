using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A name that changed: the name before and the name after.
    /// </summary>
    public class NameChangedEventArgs : EventArgs
    {
        public NameChangedEventArgs(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }
}
