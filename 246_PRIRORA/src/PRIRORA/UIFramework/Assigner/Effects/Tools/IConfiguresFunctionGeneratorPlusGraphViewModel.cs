/*
 * Supplies a function-generator graph with its plot point count and its frequency and gain display
 * limits. It also gives the current gain, tone frequency and band-pass state, each with its own
 * change event.
 */
using System;

namespace PRIRORA.UIFramework.Assigner.Effects.Tools
{
    public interface IConfiguresFunctionGeneratorPlusGraphViewModel
    {
        int NumPlotValues { get; }

        double MinGraphDisplayFreqHz { get; }
        double MaxGraphDisplayFreqHz { get; }
        double MinGraphDisplayGainDb { get; }
        double MaxGraphDisplayGainDb { get; }

        double GainDb { get; }
        event Action GainChanged;

        double ToneFreqHz { get; }
        event Action ToneFreqChanged;

        bool BandPassInState { get; }
        event Action BandPassInChanged;
    }
}
