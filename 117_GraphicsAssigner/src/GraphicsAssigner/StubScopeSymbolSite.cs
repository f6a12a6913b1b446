/*
 * Console-wide function named after the given name plus ".SelectedIndex" that ignores all input
 * and only publishes integers: each write to FreeToolbox is sent to its displays as an
 * IntValueEventArgs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class StubScopeSymbolSite : AssignerFunction
    {
        public StubScopeSymbolSite(string name)
            : base(
                string.Concat(name, ".SelectedIndex"),
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, null, InputValidity.InputValidUnknown)
        {
        }

        public int FreeToolbox
        {
            set { SendToDisplays(new IntValueEventArgs(value)); }
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
