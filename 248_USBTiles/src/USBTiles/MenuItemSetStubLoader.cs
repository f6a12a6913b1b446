/*
 * Maps the integer from HideImage onto switch events and shows the state on an indicator. A
 * positive value sends PrePress and then Press and lights the indicator; zero or below sends
 * Release and turns the indicator off.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Defines a 'special' assigner control for toggling a VM control applied to a VM input
    /// </summary>
    public class MenuItemSetStubLoader : FormSiteStubLoader
    {
        /// <summary>
        /// Indicator given to the constructor and updated on every HideImage call.
        /// </summary>
        private readonly SymbolTokenStubLoader indicator;

        public MenuItemSetStubLoader(string name, AssignerRegularity regularity, int row, int column, DirectoryAttributeStubLoader input, SymbolTokenStubLoader indicator)
            : base(name, regularity, row, column, input)
        {
            this.indicator = indicator;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HideImage(int value)
        {
            if (value > 0)
            {
                // PrePress always comes before Press, and the indicator changes only after the
                // switch events have been sent.
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
                indicator.GenerateActivity(true);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
                indicator.GenerateActivity(false);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }
}
