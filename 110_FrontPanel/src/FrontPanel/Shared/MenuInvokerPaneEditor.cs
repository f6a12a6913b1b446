/*
 * A boolean switch function under the legends "En", "En Analyser" and "Enable Analyser". It starts
 * true, keeps its value in showfile storage without grouping and lights its LED green. Each
 * hardware update only calls UpdateEnableFftOverlayFunction on the FftOverlayManager given to the
 * constructor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    internal class MenuInvokerPaneEditor : BoolGenericFunction
    {
        #region Public Constructors

        public MenuInvokerPaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, FftOverlayManager fftOverlayManager)
            : base(falseValue, false)
        {
            _fftOverlayManager = fftOverlayManager;

            SetFunctions(new SwitchGenericAssignerFunction(senderName, engineType, regular, preferences, nodeLength, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));
            // Runs after SetFunctions, so the colour is set on the switch function that call has
            // just installed.
            GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        #endregion

        #region Nonpublic Fields

        private static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.True;
        private static readonly string[] nodeLength = new string[] { "En", "En Analyser", "Enable Analyser" };
        private readonly FftOverlayManager _fftOverlayManager;

        #endregion
        protected override void UpdateHardware()
        {
            _fftOverlayManager.UpdateEnableFftOverlayFunction();
        }
    }
}
