namespace UIFramework.Assigner {
    using System;
    using PRIRORA.UIFramework.Assigner.Versioning;

    /// <summary>
    /// Context information when generating database tree lines.
    /// </summary>
    internal abstract class DatabaseTreeLineContext : Updater {
        protected DatabaseTreeLineContext(VersionDataCache captionID) : base(captionID) {
        }

        /// <summary>
        /// Reading the component type always throws NotSupportedException until a subclass
        /// overrides it.
        /// </summary>
        public override Type VersionedComponentType
            => throw new NotSupportedException();
    } // Class DatabaseTreeLineContext
} // Namespace UIFramework.Assigner
