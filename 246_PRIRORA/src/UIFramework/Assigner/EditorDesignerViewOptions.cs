using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    /// <summary>
    /// Base progress handler that does not accept progress updates.
    /// </summary>
    internal abstract class EditorDesignerViewOptions : IHandlesProgress
    {
        /// <summary>
        /// initializes a new instance of the <see cref="EditorDesignerViewOptions"/> class.
        /// </summary>
        protected EditorDesignerViewOptions()
        {

        }

        /// <summary>
        /// Handles/sets the progress for this control.
        /// </summary>
        /// <param name="progressArgs">The progress data to handle/set.</param>
        /// <exception cref="System.NotSupportedException"><see cref="EditorDesignerViewOptions"/> does not support setting progress.</exception>
        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            // Every call throws, whatever the argument, so a subclass that is wired as a progress
            // handler must hide this method or the first progress update will raise
            // NotSupportedException in the caller.
            throw new NotSupportedException();
        }
    }
}
