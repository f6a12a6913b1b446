/*
 * Holds a preset number from 0 to 5 as a knob. It is saved as a flexible parameter in the show
 * file rather than in a snapshot, and it is never grouped with other channels. UpdateHardware is
 * empty, so this class sends nothing anywhere when the value changes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioEngine.Interface;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante;
using PRIRORA.TempestUtils;
using PRIRORA.TempestUtils.ShowConfigurator_Ex;

namespace AudioServer
{
    internal class PluginType : IntRealGenericFunction
    {
        private static readonly string[] legends = {"IP#", "IP# Preset"};

        public PluginType(string name, AssignerRegularity regularity, int channel, int slot, int initialValue)
            : base(new RealValueEventArgs(initialValue), 0, 5, double.NaN, double.NaN)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, slot, DisplayAs.KnobIp, legends, this, false, ScaleType.Linear,
                double.NaN, double.NaN, 1, DisplayUnits.Db, KnobGenericAssignerFunction.LinkBehaviour.LinkOnMultiChFunction, false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.FlexibleParam),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
