/*
 * Helper half of the virtual proxy's pair, built with the shared trace source; it reports Index 1
 * and has no work in its close step.
 */
using PRIRORA.GpiIO;
using PRIRORA.Severity;

namespace KvmCard
{
    internal sealed class EditorHelperRegistryTree : BuilderConverterRegistryTree
    {
        private readonly SeverityTraceSource traceSource;

        public EditorHelperRegistryTree(SeverityTraceSource traceSource)
            : base(12)
        {
            this.traceSource = traceSource;
        }

        public override int Index
        {
            get { return 1; }
        }

        protected override void CloseDatabase()
        {
        }
    }
}
