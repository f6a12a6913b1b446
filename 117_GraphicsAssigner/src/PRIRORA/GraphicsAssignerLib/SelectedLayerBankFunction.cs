using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The layer and bank selected for one bay: a layer and bank sent to it (by the bay's layer
    /// selection control, or from the GUI) is shown to every control assigned to it, so the
    /// selection reaches the layer selection block whichever side made it.
    /// </summary>
    public class SelectedLayerBankFunction : AssignerFunction
    {
        public SelectedLayerBankFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsLayerBankSelection)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            LayerBankEventArgs layerBank = e as LayerBankEventArgs;
            if (layerBank != null)
            {
                SendToDisplays(new LayerBankEventArgs(layerBank.LayerId, layerBank.BankIndex));
            }
        }
    }
}
