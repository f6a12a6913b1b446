using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base type for any implementation of a bootstraped server.
    /// </summary>
    public abstract class BootstrapServer : IServerBootstrapComponent
    {
        /// <summary>
        /// Create a new server.
        /// </summary>
        protected BootstrapServer()
        {
            // The constructor calls Initialize, so the trace fires for every derived server.
            // GetType reports the derived type.
            Initialize();
        }

        /// <summary>
        /// Initialize the server by calling <see cref="CompositionTrace.TraceComposing(IServerBootstrapComponent)"/>.
        /// </summary>
        public void Initialize()
        {
            CompositionTrace.TraceComposing(this);
        }
    }
}
