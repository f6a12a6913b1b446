namespace Project
{
    using System;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Event data that carries a tag string with its TagAssignmentData. Both are settable and can
    /// be null.
    /// </summary>
    internal class EditorConverterMethodTree : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorConverterMethodTree"/> class.
        /// </summary>
        public EditorConverterMethodTree()
        {
        }

        /// <summary>
        ///     Gets or sets the tag.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        ///     Gets or sets the data.
        /// </summary>
        public TagAssignmentData Data { get; set; }
    }
}
