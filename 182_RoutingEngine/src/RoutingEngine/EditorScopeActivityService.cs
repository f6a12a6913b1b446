/*
 * Carries an IStreamingContext and an ISpecifiesStreamedSignal, both settable after construction,
 * and drops both references when disposed through the managed path.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;

    internal sealed class EditorScopeActivityService : DisposableObject
    {
        private IStreamingContext context;
        private ISpecifiesStreamedSignal streamedSignalSpecifier;

        public EditorScopeActivityService(IStreamingContext streamingContext, ISpecifiesStreamedSignal signalSpecifier)
        {
            Context = streamingContext;
            StreamedSignalSpecifier = signalSpecifier;
        }

        public IStreamingContext Context { get => context; set => context = value; }
        public ISpecifiesStreamedSignal StreamedSignalSpecifier { get => streamedSignalSpecifier; set => streamedSignalSpecifier = value; }

        /// <summary>
        /// Clearing runs inside try so that base.Dispose in finally still runs if it throws; the
        /// references are only cleared when managed resources may be disposed, not on the finalizer
        /// path.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    Context = null;
                    StreamedSignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
