/*
 * Supplies the MIDI settings for the shared device I/O builder: MIDI signals, 1 for
 * ListPartitionAndReplaceDomain, uint.MaxValue as the summing count, and a bit count of 1 for
 * every IoStyle.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RouterCard
{
    sealed class MemoryInfoDirectoryManager : SolutionFactoryDirectoryManager
    {
        public MemoryInfoDirectoryManager(IEnvironment environment) : base(environment)
        {
        }

        public override Signals DisablePaneAndReplaceDomain
        {
            get { return Signals.Midi; }
        }

        public override ushort ListPartitionAndReplaceDomain
        {
            get { return 1; }
        }

        public override uint windowDisposedAndrootLog
        {
            get { return uint.MaxValue; }
        }

        protected override int LoadVectorAndReplaceDomain(IoStyle ioStyle)
        {
            return 1;
        }
    }
}
