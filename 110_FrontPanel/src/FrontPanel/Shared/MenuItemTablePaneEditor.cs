/*
 * A boolean switch function under the legends "AF", "An Follow Sel" and "Analyser Follows Selected
 * Path/FX Slot". It starts true, keeps its value in showfile storage without grouping and uses the
 * green-red LED colour type. Each hardware update only calls UpdateFollowSelectedPathFunction on
 * the given FftOverlayManager.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    internal class MenuItemTablePaneEditor : BoolGenericFunction
    {
        #region Public Constructors

        public MenuItemTablePaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, FftOverlayManager fftOverlayManager)
            : base(falseValue, false)
        {
            _fftOverlayManager = fftOverlayManager;

            SetFunctions(new SwitchGenericAssignerFunction(senderName, engineType, regular, preferences, nodeLength, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));
            // Follows SetFunctions, so the switch function handed to it is in place when its base
            // colour is set.
            GenericAssignerFunction.SetBaseColour(LedColourType.GreenRed, true);
        }

        #endregion

        #region Nonpublic Fields

        private static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.True;
        private static readonly string[] nodeLength = new string[] { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" };
        private readonly FftOverlayManager _fftOverlayManager;

        #endregion
        protected override void UpdateHardware()
        {
            _fftOverlayManager.UpdateFollowSelectedPathFunction();
        }
    }
}
