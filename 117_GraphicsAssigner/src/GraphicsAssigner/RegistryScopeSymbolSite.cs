/*
 * Drives one bank selection block, identified by its index, through four per-bay functions: an LED
 * showing the bank colour, a name display, a Call key and an assign-swap-bank key. The owner
 * enables or disables the block with IncreaseDeployment and UnregisterXmlFile, sets the Call LED
 * with RegisterAssistant, and sets the name bitmap inversion with ReduceAction. Key presses are
 * reported back to the owning LayerSelectionBlock with the bank index.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal class RegistryScopeSymbolSite
    {
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("BankSelectionBlock");

        /// <summary>
        /// Static event args shared by every instance, so the same objects are sent to all
        /// displays.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs invertedBitmap =
            new InverseTileBitmapDisplayValueEventArgs(true);

        private static readonly InverseTileBitmapDisplayValueEventArgs normalBitmap =
            new InverseTileBitmapDisplayValueEventArgs(false);

        private static readonly LedValueEventArgs swapBankLed = LedValueEventArgs.Create(LedStatus.Flash,
            LedColourType.Red, LedColourType.NotSet);

        private static readonly LedValueEventArgs offLed = LedValueEventArgs.Off;

        private readonly LayerSelectionBlock selectionBlock;
        private readonly int bankIndex;
        private readonly ReadonlyLedAssignerFunction bankColor;
        private readonly StringDisplayAssignerFunction bankName;
        private readonly PressReleaseFunction bankCall;
        private readonly PressReleaseFunction assignSwapBank;
        private bool invertBitmap;


        public RegistryScopeSymbolSite(LayerSelectionBlock block, int regular, int index)
        {
            selectionBlock = block;
            bankIndex = index;

            bankColor = new ReadonlyLedAssignerFunction("BankColor",
                AssignerRegularity.PerBay, regular, index);
            bankName = new StringDisplayAssignerFunction("BankName",
                AssignerRegularity.PerBay,
                regular, index);

            bankCall = new PressReleaseFunction("BankCall",
                AssignerRegularity.PerBay,
                regular, index);
            bankCall.AddLegend("Call");
            bankCall.OnPressed += OnBankCallPressed;

            assignSwapBank = new PressReleaseFunction("AssignSwapBank",
                AssignerRegularity.PerBay, regular, index);
            // Both press and release handlers are attached so the block hears when swap assignment
            // starts and ends.
            assignSwapBank.OnPressed = OnAssignSwapBankPressed;
            assignSwapBank.OnReleased = OnAssignSwapBankReleased;

            // Each block starts in the disabled state until IncreaseDeployment is called.
            UnregisterXmlFile();
        }


        internal void ReduceAction(bool inverted)
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}",
                new object[] { inverted, invertBitmap });
            // Only a change of state is sent; invertBitmap starts false, so a first call with
            // false sends nothing.
            if (invertBitmap != inverted)
            {
                invertBitmap = inverted;
                bankName.SendToDisplays(invertBitmap ? invertedBitmap : normalBitmap);
            }
        }

        public void UnregisterXmlFile()
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", new object[] { bankIndex });

            // Disabling marks colour and Call validity as unknown rather than invalid, blanks the
            // name and makes the swap key invalid.
            bankColor.SetOutputValidity(OutputValidity.OutputValidUnknown);
            bankColor.SendToDisplays(offLed);

            bankCall.SetOutputValidity(OutputValidity.OutputValidUnknown);
            bankCall.SetInputValidity(InputValidity.InputValidUnknown);
            bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
            assignSwapBank.SetValidity(false);
        }

        /// <summary>
        /// Mirrors UnregisterXmlFile: outputs become valid, the LED shows the given colour
        /// steadily, the name is shown, and the swap key is valid unless disableSwapAssign is true.
        /// </summary>
        public void IncreaseDeployment(LedColourType colour, string name, bool disableSwapAssign)
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", new object[] { bankIndex });

            bankColor.SetOutputValidity(OutputValidity.OutputValid);
            bankColor.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.NotSet));

            bankCall.SetOutputValidity(OutputValidity.OutputValid);
            bankCall.SetInputValidity(InputValidity.InputValid);
            bankName.SendToDisplays(new TextValueEventArgs(name));
            assignSwapBank.SetValidity(!disableSwapAssign);
        }

        public void RegisterAssistant(bool selected)
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}",
                new object[] { bankIndex, selected });
            // Only the Call LED changes; bank colour and name stay as set by enable or disable.
            bankCall.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }


        private void OnBankCallPressed()
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", new object[] { bankIndex });
            selectionBlock.CopyConfig(bankIndex);
        }

        private void OnAssignSwapBankPressed()
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank",
                new object[] { bankIndex });
            // Tells the block first, then flashes the swap key red with no second colour.
            selectionBlock.BatchBuildComponent(bankIndex);
            assignSwapBank.SendToDisplays(swapBankLed);
        }

        private void OnAssignSwapBankReleased()
        {
            // Release only notifies the block and leaves the swap key's LED as it was set on
            // press.
            selectionBlock.AssignSwapBankReleased();
        }
    }
}
