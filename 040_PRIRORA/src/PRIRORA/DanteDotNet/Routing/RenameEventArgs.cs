using System;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// A routing device was reopened under another name than the one it had.
    /// </summary>
    public class RenameEventArgs : EventArgs
    {
        public RenameEventArgs(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; }

        public string NewName { get; }
    }
}
