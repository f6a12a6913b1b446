/*
 * Converter half of the virtual proxy's pair, derived from AssistantStreamRegistryTree; it holds
 * the shared trace source and reports Index 1.
 */
using PRIRORA.GpiIO;
using PRIRORA.Severity;

namespace KvmCard
{
    internal sealed class ReferenceCollectionRegistryTree : AssistantStreamRegistryTree
    {
        private readonly SeverityTraceSource traceSource;

        public ReferenceCollectionRegistryTree(SeverityTraceSource traceSource)
            : base(12)
        {
            this.traceSource = traceSource;
        }

        public override int Index
        {
            get { return 1; }
        }
    }
}
