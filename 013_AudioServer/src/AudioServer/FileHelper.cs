using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Switch function that starts the loudness meter ("LoudnessMeterStart" of TreeNodeDesigner); the
    /// meter block lights its LED while the meter runs. Written from its caller: no file holds it.
    /// </summary>
    internal class FileHelper : DisableableAssignerFunction
    {
        public FileHelper(string name, AssignerRegularity regularity, int regular, int subIndex, TreeNodeDesigner meter)
            : base(name, regularity, regular, subIndex, DisplayAs.DisplayAsSwitch)
        {
            AddLegends(legends);
            meterBlock = meter;
        }

        private static readonly string[] legends = { "Strt", "Start" };

        private readonly TreeNodeDesigner meterBlock;

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;

            if (sw != null && (sw.SwitchValue == SwitchEventType.On || sw.SwitchValue == SwitchEventType.Press))
            {
                meterBlock.ReduceOptions(LoudnessMeterProcess.DspTrigger.Start);
            }
        }
    }
}
