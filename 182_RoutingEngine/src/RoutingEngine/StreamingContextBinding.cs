/*
 * Pairs a streaming context with a signal specifier in one disposable object. The constructor sets
 * both, and the public setters can replace either one later. Disposing with managed resources
 * allowed clears both references, so reads after that return null.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>Holds a streaming context together with the signal specifier it was created for.</summary>
    sealed class StreamingContextBinding : DisposableObject
    {
        private IStreamingContext context;
        private ISpecifiesStreamedSignal signalSpecifier;

        public StreamingContextBinding(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier)
        {
            Context = context;
            StreamedSignalSpecifier = signalSpecifier;
        }

        public IStreamingContext Context
        {
            get { return context; }
            set { context = value; }
        }

        public ISpecifiesStreamedSignal StreamedSignalSpecifier
        {
            get { return signalSpecifier; }
            set { signalSpecifier = value; }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // When this flag is false, only the base disposal runs and the references stay
                // set.
                if (canDisposeManagedResources)
                {
                    Context = null;
                    StreamedSignalSpecifier = null;
                }
            }
            finally
            {
                // Because this is in the finally block, base disposal still runs if clearing the
                // references throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
