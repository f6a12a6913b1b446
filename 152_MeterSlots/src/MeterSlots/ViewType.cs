/*
 * Wraps one real-valued setting as a published function. The base DeviceConverter receives the
 * default, minimum and maximum. The constructor then registers an Emulator descriptor, a
 * FunctionService and a ControlScope, each built with a reference back to this instance.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class ViewType : DeviceConverter
    {
        public ViewType(string functionName, int channel, AssignerRegularity regularity,
                         int index, double defaultValue, double minimum,
                         double maximum, string[] shortNames)
            : base(new RealValueEventArgs(defaultValue),
                   minimum, maximum, Double.NaN, Double.NaN)
        {
            // The descriptor takes regularity before channel, the reverse of this constructor's
            // parameter order. It is fixed to decibel display on a linear scale.
            HidePlugin
                (
                    new Emulator
                        (
                            functionName, regularity, channel, index,
                            DisplayAs.Decibels,
                            shortNames,
                            this, false, ScaleType.Linear,
                            Double.NaN, Double.NaN, 1d, DisplayUnits.Decibels
                        ), new FunctionService(this), new ControlScope(this)
                );
        }

        protected override void UpdateHardware()
        {
        }
    }
}
