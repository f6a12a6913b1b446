/*
 * Holds a streaming context and a streamed-signal specifier, and releases both references when
 * disposed.
 */
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ReferenceManagerConditionInfo : EphemeralObject
    {
        public ReferenceManagerConditionInfo(IStreamingContext context, ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            Context = context;
            StreamedSignalSpecifier = streamedSignalSpecifier;
        }

        /// <summary>
        /// Both properties have public setters, so holders can swap either value before disposal,
        /// which sets both to null.
        /// </summary>
        public IStreamingContext Context { get; set; }

        public ISpecifiesStreamedSignal StreamedSignalSpecifier { get; set; }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    Context = null;
                    StreamedSignalSpecifier = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
