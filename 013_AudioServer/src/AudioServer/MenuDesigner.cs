/*
 * A disableable button, off by default, with "Paus"/"Pause" legends. On release it sends the
 * PeakResetHold trigger to the scope.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.LoudnessMeterProcess;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MenuDesigner : DisableableAssignerFunction
    {
        private static readonly string[] Legends = {"Paus", "Pause"};
        private readonly SolutionScope _scope;

        public MenuDesigner(string name, AssignerRegularity regularity, int index, int subIndex,
            SolutionScope scope)
            : base(name, regularity, index, subIndex, DisplayAs.ButtonOff)
        {
            AddLegends(Legends);
            _scope = scope;
        }

        protected override void Input(ValueEventArgs e)
        {
            var switchArgs = e as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                // A press is ignored. Unlike the reset button, no RemoveRegistry call follows the
                // trigger.
                if (switchArgs.SwitchValue == SwitchEventType.Released || switchArgs.SwitchValue == SwitchEventType.FalseVal)
                {
                    _scope.GenerateToolbar(DspTrigger.PeakResetHold);
                }
            }
        }
    }
}
