/*
 * A switch-style assigner function that sends a stop trigger to the meter block given to its
 * constructor when it is switched on or pressed. Its legends are the pause labels, and the meter
 * reference is stored once and used for every qualifying input.
 */
using PRIRORA.AssignerLib;
using static PRIRORA.AudioEngineLib.LoudnessMeterProcess;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class BookmarkDictionary : DisableableAssignerFunction
    {
        public BookmarkDictionary(string name, AssignerRegularity regularity, int regular, int subIndex, TreeNodeDesigner meter)
            : base(name, regularity, regular, subIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(legends);
            meterBlock = meter;
        }

        private static readonly string[] legends = { "Paus", "Pause" };

        private readonly TreeNodeDesigner meterBlock;

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not switch events cast to null here and are ignored.
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;

            if (sw != null)
            {
                // Only On and Press act, so any other switch value leaves the meter untouched.
                if (sw.SwitchValue == SwitchEventType.On || 
                    sw.SwitchValue == SwitchEventType.Press)
                {
                    meterBlock.ReduceOptions(DspTrigger.Stop);
                }
            }
        }
    }
}
