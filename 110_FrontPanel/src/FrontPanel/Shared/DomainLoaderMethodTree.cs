/*
 * Provides a boolean front-panel function that starts true and is labelled "En"/"En
 * Analyser"/"Enable Analyser". A switch assigner function sets its value, showfile storage keeps
 * it, and its base colour is dark medium blue. Each hardware update is handed to the shared FFT
 * overlay manager through UpdateEnableFftOverlayFunction.
 */
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class DomainLoaderMethodTree : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs lineToken = BoolValueEventArgs.True;
        private static readonly string[] currentLine = { "En", "En Analyser", "Enable Analyser" };
        private readonly FftOverlayManager optionsToken;

        public DomainLoaderMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, FftOverlayManager cancelDisposed) 
            : base (lineToken, false)
        {
            optionsToken = cancelDisposed;
            SetFunctions(
                new SwitchGenericAssignerFunction(outputCollection, childWrapper, previousLine, logCollection, currentLine, this),
                new ShowfileStorageGenericStorage(this, DataType.ShowfileStorageType),
                new NoGenericGrouping(this));
            GenericAssignerFunction.SetBaseColour(LedColourType.DarkMediumBlue, true);
        }

        protected override void UpdateHardware()
        {
            // The manager stored in the constructor must not be null, because every update calls
            // it.
            optionsToken.UpdateEnableFftOverlayFunction();
        }
    }
}
