/*
 * Holds a streaming context and a streamed-signal specifier behind settable properties, and
 * releases both references when it is disposed.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// This file contains the definition for the <see cref="DirectoryDatabaseEditor"/> class.
    /// </summary>
    internal sealed class DirectoryDatabaseEditor : DisposableObject
    {
        private IStreamingContext context;
        private ISpecifiesStreamedSignal streamedSignalSpecifier;

        public DirectoryDatabaseEditor(IStreamingContext context, ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            // Values are stored as given, without null checks.
            Context = context;
            StreamedSignalSpecifier = streamedSignalSpecifier;
        }

        public IStreamingContext Context
        {
            get
            {
                return context;
            }

            set
            {
                context = value;
            }
        }

        public ISpecifiesStreamedSignal StreamedSignalSpecifier
        {
            get
            {
                return streamedSignalSpecifier;
            }
            set
            {
                streamedSignalSpecifier = value;
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Both references are cleared only on managed disposal. Base disposal runs in
                    // finally, so it still happens if clearing fails.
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
