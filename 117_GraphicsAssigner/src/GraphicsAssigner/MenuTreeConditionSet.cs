/*
 * Per-console string display named after the menu with a .SelectedIndex suffix. Writing CheckMenu
 * sends that integer to its displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // Shows the selected index of a menu
    internal class MenuTreeConditionSet : AssignerFunction
    {
        public MenuTreeConditionSet(string name)
            : base(name + ".SelectedIndex", AssignerRegularity.PerConsole,
                0, 0,
                DisplayAs.DisplayAsString, null, InputValidity.InputInvalid, OutputValidity.OutputValid)
        {
        }

        public int CheckMenu
        {
            set { SendToDisplays(new IntValueEventArgs(value)); }
        }

        /// <summary>
        /// Input is declared invalid in the constructor, so it is ignored here.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            
        }
    }
}
