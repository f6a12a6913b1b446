/*
 * Event arguments that carry a tag string and its TagAssignmentData; both are settable and stay
 * null until set.
 */
using System;

using PRIRORA.ProjectLib;

namespace Project
{
    internal class TagAssignmentEventArgs : EventArgs
    {
        private string tag;
        private TagAssignmentData data;

        public string Tag {
            get => tag;
            set => tag = value;
        }

        public TagAssignmentData Data {
            get => data;
            set => data = value;
        }
    }
}
