using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// Class to construct software components used by the framework for the purposes of retrieving/checking
    /// component versions, as well as installing components.
    /// </summary>
    public abstract class UpdaterFactory
    {
        /// <summary>
        /// Construct a version checker/installer.
        /// </summary>
        /// <returns>A version checker/installer.</returns>
        public abstract Updater Build();

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdaterFactory"/> class.
        /// </summary>
        protected UpdaterFactory()
        {
           
        }

        /// <summary>
        /// Build an <see cref="Updater"/> and connect to the specified <see cref="IHandlesProgress"/>, so that
        /// any progress events indicated by the specified <see cref="IHandlesProgress"/> handler
        /// will be passed on to the <see cref="Updater"/> instance.
        /// </summary>
        /// <param name="progressHandler">The <see cref="IHandlesProgress"/> handler.</param>
        /// <returns>An <see cref="Updater"/>.</returns>
        internal Updater OrderResource(IHandlesProgress progressHandler)
        {
            // Build is abstract, so the concrete factory decides which Updater is returned. The
            // handler is attached only after construction, so the Updater has no handler while its
            // constructor runs.
            Updater newClassInstance = Build();
            // A null handler is stored as is. Each call builds a fresh Updater, so one factory can
            // serve several handlers without sharing state.
            newClassInstance.ProgressHandler = progressHandler;
            return newClassInstance;
        }
    }
}
