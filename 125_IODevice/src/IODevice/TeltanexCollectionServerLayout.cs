/*
 * Takes its trace source from the owner at construction and exposes it read-only through Trace;
 * CloseClient always returns false. A null owner throws when the constructor reads owner.Trace.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public sealed class TeltanexCollectionServerLayout : ReferenceSerializerServerLayout
    {
        private SeverityTraceSource trace;

        public TeltanexCollectionServerLayout(ClientSetServerLayout owner)
        {
            this.Trace = owner.Trace;
        }

        public SeverityTraceSource Trace
        {
            get
            {
                return this.trace;
            }
            private set
            {
                this.trace = value;
            }
        }

        public bool CloseClient
        {
            get
            {
                return false;
            }
        }
    }
}
