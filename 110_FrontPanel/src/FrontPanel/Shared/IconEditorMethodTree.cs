/*
 * Provides a boolean front-panel function that starts true and is labelled "AF"/"An Follow
 * Sel"/"Analyser Follows Selected Path". A switch assigner function sets its value, showfile
 * storage keeps it, and its base colour is dark medium green. Each hardware update is handed to
 * the shared FFT overlay manager through UpdateFollowSelectedPathFunction.
 */
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class IconEditorMethodTree : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs lineToken = BoolValueEventArgs.True;
        private static readonly string[] currentLine = { "AF", "An Follow Sel", "Analyser Follows Selected Path" };
        private readonly FftOverlayManager optionsToken;

        public IconEditorMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, FftOverlayManager cancelDisposed)
            : base(lineToken, false)
        {
            optionsToken = cancelDisposed;
            SetFunctions(
                new SwitchGenericAssignerFunction(outputCollection, childWrapper, previousLine, logCollection, currentLine, this),
                new ShowfileStorageGenericStorage(this, DataType.ShowfileStorageType),
                new NoGenericGrouping(this));
            GenericAssignerFunction.SetBaseColour(LedColourType.DarkMediumGreen, true);
        }

        protected override void UpdateHardware()
        {
            // The manager stored in the constructor must not be null, because every update calls
            // it.
            optionsToken.UpdateFollowSelectedPathFunction();
        }
    }
}
