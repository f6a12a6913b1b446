using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Imports the available <seealso cref="BootstrapServer"/> object in the system as defined by the type param.
    /// </summary>
    /// <typeparam name="T">The server type to import.</typeparam>
    public class ServerBootstrapCompositionContainerHelper<T> : MemoryHelper, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// The implemented servers in the system.
        /// </summary>
        [ImportMany]
        private IEnumerable<T> servers;

        /// <summary>
        /// Create a new ServerBootstrapCompositionContainerHelper.
        /// </summary>
        public ServerBootstrapCompositionContainerHelper()
        {
        }

        /// <summary>
        /// All of the implementations of the import composable part.
        /// </summary>
        public IEnumerable<T> Servers => servers;

        /// <summary>
        /// MEF calls this once the servers import has been set. Explicit implementation keeps it
        /// off the public surface, and subclasses hook in through OnServersImported instead.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            OnServersImported();
        }

        /// <summary>
        /// Subclasses are encouarged to override this an handle their successful import logic here.
        /// </summary>
        protected virtual void OnServersImported()
        {
        }

        /// <summary>
        ///     Call the default behaviour for Dispose, and de-initialize whatever we need in this types
        ///     Dispose behaviour.
        /// </summary>
        /// <param name="disposing">True when this is being disposed of by the user.</param>
        protected override void DetachMenuItem(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the imported collection lets the servers be released. The base
                    // disposal runs in finally regardless.
                    servers = null;
                }
            }
            finally
            {
                base.DetachMenuItem(disposing);
            }
        }
    }
}
