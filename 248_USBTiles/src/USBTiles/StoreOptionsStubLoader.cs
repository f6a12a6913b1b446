using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Defines a 'special' assigner control for toggling a VM control applied to a VM input
    /// </summary>
    public class StoreOptionsStubLoader : FormSiteStubLoader
    {
        public StoreOptionsStubLoader(string name, AssignerRegularity regularity, int row, int column, DirectoryAttributeStubLoader input)
            : base(name, regularity, row, column, input)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HideImage(int value)
        {
            // Any positive value presses; zero or a negative value releases.
            Send(value > 0 ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }
}
