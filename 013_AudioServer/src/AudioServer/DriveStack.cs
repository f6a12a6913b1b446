/*
 * A switch-style assigner function that, when switched on or pressed, sends a reset trigger to the
 * meter block given at construction and then calls TestSolution on it. Its legends are the reset
 * labels, and inputs that are not switch events, or are other switch values, do nothing.
 */
using PRIRORA.AssignerLib;
using static PRIRORA.AudioEngineLib.LoudnessMeterProcess;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DriveStack : DisableableAssignerFunction
    {
        public DriveStack(string name, AssignerRegularity regularity, int regular, int subIndex, TreeNodeDesigner meter)
            : base(name, regularity, regular, subIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(legends);
            meterBlock = meter;
        }

        private static readonly string[] legends = { "Res", "Reset", "Reset Meters"};

        private readonly TreeNodeDesigner meterBlock;

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;

            if (sw != null)
            {
                if (sw.SwitchValue == SwitchEventType.On || 
                    sw.SwitchValue == SwitchEventType.Press)
                {
                    // The reset trigger goes first and TestSolution second, in that order, on
                    // every On or Press event.
                    meterBlock.ReduceOptions(DspTrigger.Reset);
                    meterBlock.TestSolution();
                }
            }
        }
    }
}
