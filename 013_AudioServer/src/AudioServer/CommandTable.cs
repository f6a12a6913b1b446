/*
 * An enum generic function over LoudnessMeterMode that defaults to ItuR1770. It is shown as a
 * button labelled "Mode", stored in snapshots of the scope's AutoSection and linked into
 * master/slave grouping. Each hardware update calls ClearPartition on the scope.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class CommandTable : EnumGenericFunction<LoudnessMeterMode>
    {
        private readonly SolutionScope _scope;
        private static readonly string[] Legends = {"Mode"};

        /// <summary>
        /// This one public static instance is shared by every CommandTable and is also passed to
        /// the base constructor as the default value.
        /// </summary>
        public static readonly EnumValueEventArgs<LoudnessMeterMode> currentCancel = new EnumValueEventArgs
            <LoudnessMeterMode>(LoudnessMeterMode.ItuR1770);

        public CommandTable(string name, AssignerRegularity regularity, int index, int subIndex,
            SolutionScope scope)
            : base(currentCancel, null, false)
        {
            _scope = scope;
            SetFunctions(
                new EnumGenericAssignerFunction<LoudnessMeterMode>(name, regularity, index, subIndex,
                    Legends, this, DisplayAs.Button), new SnapshotStorageGenericStorage(this, _scope.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _scope.ClearPartition();
        }
    }
}
