/*
 * Holds a real knob value in dB for an AssistantStack, stored in the owner's snapshot section and
 * linked to its master. Whenever the base class asks for a hardware update, the owner regenerates
 * its XML file. No value is passed on, so the owner has to read the current value back from this
 * object.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConditionOptions : RealGenericFunction
    {
        private readonly AssistantStack owner;

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);
        private static readonly string[] legends = { "LsRs", "Ls Rs" };

        public ConditionOptions(string name, AssignerRegularity regularity, int channel, int slot,
                 AssistantStack owner)
            :base(defaultValue, -10000, 10, -85, double.NaN)
        {
            this.owner = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, slot, DisplayAs.Knob, legends, this, false, ScaleType.Linear,
                double.NaN, double.NaN, 1, DisplayUnits.Db, KnobGenericAssignerFunction.LinkBehaviour.LinkOnMultiChFunction, false),
                new SnapshotStorageGenericStorage(this,owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.GenerateXmlFile();
        }
    }
}
