/*
 * Turns a signal flow into the plural route kind used in status messages: Receiving gives
 * "outputs" and Transmitting gives "inputs". Any other value, such as NoData, throws
 * ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    public static class SignalFlowsExtensions
    {
        public static string ToRouteKind(this SignalFlows signalFlow)
        {
            switch (signalFlow)
            {
                case SignalFlows.Receiving:
                    return "outputs";
                case SignalFlows.Transmitting:
                    return "inputs";
                default:
                    throw new ArgumentOutOfRangeException("Only " + SignalFlows.Receiving + " and " + SignalFlows.Transmitting + 
                        " currently handled, received " + signalFlow.ToString() + " instead.");
            }
        }
    }
}
