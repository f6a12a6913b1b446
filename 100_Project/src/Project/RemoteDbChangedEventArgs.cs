using System;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Event args to use with remote db change events.
    /// </summary>
    internal class RemoteDbChangedEventArgs : EventArgs
    {
        private string tag;


        private TagAssignmentData data;


        /// <summary>
        /// The tag of the remote client that changed the database.
        /// </summary>
        public string Tag
        {
            get => tag;
            // The setters are public, so any handler can change the args.
            set => tag = value;
        }


        /// <summary>
        /// Which database contents changed.
        /// </summary>
        public TagAssignmentData Data
        {
            get => data;
            set => data = value;
        }
    }
}
