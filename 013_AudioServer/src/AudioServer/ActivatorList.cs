/*
 * Real-valued control with a shared default of -18.0, wired to a knob assigner showing the Legends
 * strings, to snapshot storage in the owner's AutoSection and to master/slave link grouping; each
 * hardware update is forwarded to the owner's PublishConfig.
 */
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ActivatorList : RealGenericFunction
    {
        private static readonly string[] Legends = { "Lvl", "Align Level", "Alignment Level" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-18.0);
        private readonly MenuItemStream owner;

        public ActivatorList(string name, AssignerRegularity regularity, int channel,
            int index, MenuItemStream owner)
            : base(DefaultValue, -48.0, 0.0, double.NaN, double.NaN, false)
        {
            // The owner must be stored before SetFunctions, because the snapshot storage argument
            // reads this.owner.AutoSection and would hit a null reference otherwise.
            this.owner = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, index,
                    DisplayAs.LeftRight, Legends, this, displayAsValuePopupThenIntOnly: false, stepScale: 1.0),
                new SnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        protected override void UpdateHardware()
        {
            owner.PublishConfig();
        }
    }
}
