/*
 * Implements IHostsRouterCard but leaves only RouterCard to subclasses. Reading ReaderWriter,
 * OperatingLevel or Trace throws NotSupportedException, so callers can use RouterCard alone.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard
{
    internal abstract class SymbolSetServerLayout : IHostsRouterCard
    {
        public SolutionTokenServerLayout ReaderWriter
        {
            get { throw new NotSupportedException(); }
        }

        public abstract Card041 RouterCard { get; }

        public DeploymentResolverServerLayout OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }

        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }
    }
}
