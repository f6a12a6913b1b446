/*
 * Fixed pair of Dante signal directions, transmission then reception, with a helper that runs an
 * action once for each direction in that order.
 */
using System;
using PRIRORA.SolraLor;
namespace LiveAudioServer
{
    static class DanteDirections
    {
        private static readonly SignalFlows[] directions = new[] { SignalFlows.Transmission, SignalFlows.Reception };
        public static void ForEach(Action<SignalFlows> action)
        {
            foreach (SignalFlows direction in DanteDirections.directions)
            {
                action.Invoke(direction);
            }
        }
    }
}
