namespace UIFramework.Assigner {
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner.Versioning;

    /// <summary>
    /// Context information when generating view lines.
    /// </summary>
    internal abstract class ViewScopeLineContext : IHandlesProgress {
        protected ViewScopeLineContext() {
        }

        /// <summary>
        /// Gets notified of progress changes.
        /// </summary>
        /// <param name="progressArgs">New progress values.</param>
        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
            => throw new NotSupportedException();
    } // Class ViewScopeLineContext
} // Namespace UIFramework.Assigner
