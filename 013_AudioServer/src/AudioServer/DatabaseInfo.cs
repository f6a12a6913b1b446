/*
 * A disableable button, off by default, with three legend variants, that resets meters when it is
 * let go. On release it sends the PeakResetClick trigger to the scope and then calls
 * RemoveRegistry.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.LoudnessMeterProcess;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DatabaseInfo : DisableableAssignerFunction
    {
        private static readonly string[] Legends = {"Res", "Reset", "Reset Meters"};
        private readonly SolutionScope _scope;

        public DatabaseInfo(string name, AssignerRegularity regularity, int index, int subIndex,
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
                // Only Released or FalseVal act, so pressing the button does nothing. The trigger
                // is sent before RemoveRegistry runs.
                if (switchArgs.SwitchValue == SwitchEventType.Released || switchArgs.SwitchValue == SwitchEventType.FalseVal)
                {
                    _scope.GenerateToolbar(DspTrigger.PeakResetClick);
                    _scope.RemoveRegistry();
                }
            }
        }
    }
}
