using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The bank shown on one channel view: the layer manager sends it the layer and bank position
    /// to show, and a layer position given as input (from the GUI) is shown the same way.
    /// </summary>
    public class AssignBankToScreenFunction : AssignerFunction
    {
        public AssignBankToScreenFunction(int channelViewNumber)
            : base("AssignBankToScreen", AssignerRegularity.PerConsole, 0, channelViewNumber, DisplayAs.DisplayAsLayerPosition)
        {
            ChannelViewNumber = channelViewNumber;
        }

        /// <summary>
        /// The channel view this function shows the bank on.
        /// </summary>
        public int ChannelViewNumber { get; private set; }

        protected override void Input(ValueEventArgs e)
        {
            // Only the layer name and the position in it are taken from the input.
            LayerPositionValueEventArgs position = e as LayerPositionValueEventArgs;
            if (position != null)
            {
                SendToDisplays(new LayerPositionValueEventArgs(position.LayerName, position.LayerIndex));
            }
        }
    }
}
