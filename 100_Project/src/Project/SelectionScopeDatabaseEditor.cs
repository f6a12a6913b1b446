using System;

using PRIRORA.UtilsLib;

using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Holds tag assignment data
    /// </summary>
    internal class AppTagEventArgs : EventArgs
    {
        /// <summary>
        /// Local tag backing field.
        /// </summary>
        private string tag;

        /// <summary>
        /// Local data backing field.
        /// </summary>
        private TagAssignmentData data;


        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        public string Tag
        {
            // Plain storage with no validation, so the tag may be null or empty.
            get { return this.tag; }
            set { this.tag = value; }
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public TagAssignmentData Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
    }
}
