using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The bank called to one bay's tile: its layer selection block sends it the layer and bank
    /// position; it takes no input.
    /// </summary>
    public class AssignBankToTileFunction : AssignerFunction
    {
        public AssignBankToTileFunction(int bayRegular)
            : base("AssignBankToTile", AssignerRegularity.PerBay, bayRegular, 0, DisplayAs.DisplayAsLayerPosition,
                inputValid: InputValidity.InputInvalid)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // Display only: the tile shows what the layer selection block sends.
        }
    }
}
