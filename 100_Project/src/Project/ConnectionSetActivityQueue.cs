using System;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>Parameters for tag assignment change events.</summary>
    internal class ConnectionSetActivityQueue : EventArgs
    {
        /// <value>
        ///     <para>Value for <see cref="Tag" /> property.</para>
        /// </value>
        private string tag;

        /// <value>
        ///     <para>Value for <see cref="Data" /> property.</para>
        /// </value>
        private TagAssignmentData data;

        /// <summary>
        ///     <para>Initializes a new instance of the <see cref="ConnectionSetActivityQueue" /> class.</para>
        /// </summary>
        public ConnectionSetActivityQueue()
        {
        }

        /// <summary>
        ///     <para>Gets or sets the tag.</para>
        /// </summary>
        /// <value><para>The name of the tag.</para></value>
        public string Tag
        {
            // Null until set; the default constructor leaves both properties unset.
            get => tag;
            set => tag = value;
        }

        /// <summary>
        ///     <para>Gets or sets the new tag association.</para>
        /// </summary>
        /// <value><para>The <see cref="TagAssignmentData" />.</para></value>
        public TagAssignmentData Data
        {
            // Read by OnTagAssignmentChanged for app type and machine IP, so it must be set before
            // the event is raised.
            get => data;
            set => data = value;
        }
    }
}
