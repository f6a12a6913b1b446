/*
 * Abstract router card host whose only usable member is the abstract RouterCard getter. Reading
 * ReaderWriter, OperatingLevel or Trace throws NotSupportedException.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace RouterCard
{
    abstract class DeploymentEditorMemoryResolver : PRIRORA.RouterCard.IHostsRouterCard
    {
        public ReaderWriter ReaderWriter { get { throw new System.NotSupportedException(); } }
        public IProvidesOperatingLevel OperatingLevel { get { throw new System.NotSupportedException(); } }
        public SeverityTraceSource Trace { get { throw new System.NotSupportedException(); } }
        public abstract PRIRORA.RouterCard.Card041 RouterCard { get; }
    }
}
