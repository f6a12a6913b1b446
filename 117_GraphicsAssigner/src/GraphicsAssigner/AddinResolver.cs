/*
 * Drives the four per-index bank functions of a LayerSelectionBlock: a bank colour LED, a bank
 * name text display, a call selection button and a press/release swap button. DeleteClient blanks
 * and disables all four, and the constructor calls it, so they start in that state. DeleteFunction
 * enables them again with a colour and a name. Button events go to the owning block, together with
 * this resolver's index where the block call takes one.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;

namespace GraphicsAssigner {
    internal class AddinResolver  {
        /// <summary>
        /// Holds the last brightness sent to the name display. It starts false, so a first
        /// EnableAspect(false) sends nothing.
        /// </summary>
        private bool bright;

        private readonly ReadonlyLedAssignerFunction bankColour;

        private readonly StringDisplayAssignerFunction bankName;

        private readonly SelectionFunction bankCall;

        private readonly PressReleaseFunction assignSwapBank;

        private readonly LayerSelectionBlock layerSelectionBlock;

        private readonly int index;

        public AddinResolver(LayerSelectionBlock layerSelectionBlock, int regular, int index) {
            this.layerSelectionBlock = layerSelectionBlock;
            this.index = index;
            bankColour = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.BankSwap, regular, index);
            bankName = new StringDisplayAssignerFunction("BankName", AssignerRegularity.BankSwap, regular, index);
            bankCall = new SelectionFunction("BankCall", regular, AssignerRegularity.BankSwap, index, false, false, LedColourType.Yellow);
            bankCall.AddLegend("Call");
            bankCall.OnSelect += OnBankCallSelected;
            assignSwapBank = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.BankSwap, regular, index);
            assignSwapBank.OnPressed = OnAssignSwapBankPressed;
            assignSwapBank.OnReleased = OnAssignSwapBankReleased;
            DeleteClient();
        }

        /// <summary>
        /// These event argument instances are shared by every resolver and reused on each send
        /// instead of being built again.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs _tileBitmapBright = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs _tileBitmapDim = new InverseTileBitmapDisplayValueEventArgs(false);
        private static readonly LedValueEventArgs _ledOnBright = new LedValueEventArgs(LedStatus.OnFull, LedColourType.Cyan, LedColourType.Yellow);
        private static readonly LedValueEventArgs _ledOff = LedValueEventArgs.Off;

        internal void EnableAspect(bool bright) {
            // A value is sent only when the brightness changes, so repeated calls with the same
            // value cause no display traffic.
            if (this.bright != bright) {
                this.bright = bright;
                bankName.SendToDisplays(this.bright ? _tileBitmapBright : _tileBitmapDim);
            }
        }

        public void DeleteClient() {
            bankColour.SetOutputValidity(OutputValidity.Disabled);
            bankColour.SendToDisplays(_ledOff);
            bankCall.SetOutputValidity(OutputValidity.Disabled);
            bankCall.SetInputValidity(InputValidity.Disabled);
            bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
            // The swap function is invalidated along with the other three.
            assignSwapBank.SetValidity(false);
        }

        /// <summary>
        /// swapDisabled is inverted into the swap function's validity. Passing true enables the
        /// colour, name and call functions but leaves the swap function invalid.
        /// </summary>
        public void DeleteFunction(LedColourType colour, string name, bool swapDisabled) {
            bankColour.SetOutputValidity(OutputValidity.Unvalidated);
            bankColour.SendToDisplays(new LedValueEventArgs(LedStatus.On, colour));
            bankCall.SetOutputValidity(OutputValidity.Unvalidated);
            bankCall.SetInputValidity(InputValidity.Unvalidated);
            bankName.SendToDisplays(new TextValueEventArgs(name));
            assignSwapBank.SetValidity(!swapDisabled);
        }

        public void BuildImage(bool selected) {
            bankCall.Selected = selected;
        }

        /// <summary>
        /// The selected flag is ignored. Any selection event asks the block to act on this index,
        /// and the method always returns true.
        /// </summary>
        private bool OnBankCallSelected(SelectionFunction function, bool selected) {
            layerSelectionBlock.FreeProject(index);
            return true;
        }

        /// <summary>
        /// The block is told first, and then the button's LED is set from the shared full-on value.
        /// </summary>
        private void OnAssignSwapBankPressed() {
            layerSelectionBlock.SplitNetwork(index);
            assignSwapBank.SendToDisplays(_ledOnBright);
        }

        /// <summary>
        /// The release carries no index, so the block learns only that the button was released.
        /// </summary>
        private void OnAssignSwapBankReleased() {
            layerSelectionBlock.AssignSwapBankReleased();
        }
    }
}
