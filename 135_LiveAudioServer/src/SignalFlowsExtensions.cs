/*
 * Turns a signal flow into the plural word used in status messages: "outputs" for Output and
 * "inputs" for Input.
 */
using PRIRORA.SolraLor;
using System;

namespace LiveAudioServer
{
    public static class SignalFlowsExtensions
    {
        public static string ToDescription(this SignalFlows signalFlow)
        {
            switch (signalFlow)
            {
                case SignalFlows.Output:
                    return "outputs";
                case SignalFlows.Input:
                    return "inputs";
                default:
                    // Any other value, None included, throws instead of returning a fallback word.
                    throw new ArgumentOutOfRangeException("Only " + SignalFlows.Output + " and " + SignalFlows.Input + " currently handled, received " + signalFlow + " instead.");
            }
        }
    }
}
