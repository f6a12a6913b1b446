/*
 * Turns the integer passed to HideImage into a switch Press for any positive value, or a Release
 * for zero and below, sent through Send. Prepare and Display do nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class AddinCollectionStubLoader : FormSiteStubLoader
    {
        public AddinCollectionStubLoader(string name, AssignerRegularity regularity, int row, int column, DirectoryAttributeStubLoader input)
                : base(name, regularity, row, column, input)
            {
            }   

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HideImage(int value)
        {
            if (value > 0)
            {
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }
}
