/*
 * Carries the tag key and assignment data of a tag that was added or removed, for the TagAdded and
 * TagRemoved events.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class TagAssignmentEventArgs : EventArgs
    {
        private string tag;
        private TagAssignmentData data;

        public TagAssignmentEventArgs()
        {
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public TagAssignmentData Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
