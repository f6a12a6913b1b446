namespace UIFramework.Assigner {
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// Context information when generating directory option lines.
    /// </summary>
    internal abstract class DirectoryOptionsLineContext : ILoadsInAssignerScope {
        protected DirectoryOptionsLineContext() {
        }

        /// <summary>
        /// Loading into a scope does nothing here; the argument is never read, so null passes.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope) {
        }
    } // Class DirectoryOptionsLineContext
} // Namespace UIFramework.Assigner
