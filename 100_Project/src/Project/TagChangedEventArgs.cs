/*
 * Carries a tag key and its assignment data to TagAdded and TagRemoved handlers; TagAssignments
 * fills Data with a fresh TagAssignmentData built from the stored entry.
 */
using System;
using PRIRORA.ProjectLib;

namespace Project
{
    class TagChangedEventArgs : EventArgs
    {
        private string tag;
        private TagAssignmentData data;

        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        public TagAssignmentData Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
