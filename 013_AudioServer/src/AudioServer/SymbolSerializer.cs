/*
 * Feeds an EQ graph display with the current biquad parameters of every band and one enabled flag.
 * Callers set entries with InsertBitmap and set the flag with EditPlugin. Each call resends the
 * whole graph unless update is false, which lets several changes be batched and then sent by a
 * last call with update true. Input is not expected and is only logged.
 */
using System.Linq;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    internal class SymbolSerializer : DisableableAssignerFunction
    {
        private static readonly string[] legends = { "FqLb" };

        private readonly EQGraphValueEventArgs.EQBiquadParams[] biquadParams;
        private readonly int numberOfBands;
        private bool enabled;

        public SymbolSerializer(string assignerName, AssignerRegularity assignerGroup, int assignerBlock, int assignerResource, int numberOfBands)
            : base(assignerName, assignerGroup, assignerBlock, assignerResource,
                   DisplayAs.DisplayAsEQGraph, null, // no display - just send on labels
                   InputValidity.InputValid, OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            SetInputValidity(InputValidity.InputValid, true);

            this.numberOfBands = numberOfBands;
            enabled = true;

            // One entry per band. Until InsertBitmap fills an index, that entry holds the element
            // type's default value, so the graph sent from the constructor carries only defaults.
            biquadParams = new EQGraphValueEventArgs.EQBiquadParams[numberOfBands];

            SendGraph();
        }

        protected override void Input(ValueEventArgs e)
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FiltEQGraphAssignerFunction.Input called, but doesn't expect input");
        }

        /// <summary>
        /// Set Biquad coefficients for a particular biquad
        /// </summary>
        /// <param name="index"></param>
        /// <param name="coeffs"></param>
        /// <param name="sampleRate"></param>
        /// <param name="update"></param>
        public void InsertBitmap(int index, BiquadCoeffs coeffs, double sampleRate, bool update = true)
        {
            // index must be below numberOfBands, or this array store throws
            // IndexOutOfRangeException.
            biquadParams[index] = new EQGraphValueEventArgs.EQBiquadParams(coeffs.CoeffA, 
                                                          coeffs.CoeffB,
                                                          coeffs.CoeffC,
                                                          coeffs.CoeffD,
                                                          coeffs.CoeffE,
                                                          sampleRate);
            if (update)
            {
                SendGraph();
            }
        }

        /// <summary>
        /// Set enable state of all biquads 
        /// </summary>
        /// <param name="isEnabled"></param>
        /// <param name="update"></param>
        public void EditPlugin(bool isEnabled, bool update = true)
        {
            // This is one flag for the graph as a whole; the stored entries keep their parameters.
            enabled = isEnabled;

            if (update)
            {
                SendGraph();
            }
        }

        private void SendGraph()
        {
            // ToList copies the array, so later InsertBitmap calls do not alter a graph already
            // sent. The sample rate here is read from the settings at send time, separately from
            // the per-entry rate given to InsertBitmap.
            SendToDisplays(new EQGraphValueEventArgs(biquadParams.ToList(), SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate(), enabled));
        }
    }
}
