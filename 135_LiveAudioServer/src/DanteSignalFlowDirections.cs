/*
 * Runs an action once per Dante signal-flow direction over a fixed two-element array, Output first
 * and then Input.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    internal static class DanteSignalFlowDirections
    {
        private static readonly SignalFlows[] directions = { SignalFlows.Output, SignalFlows.Input };

        public static void ForEach(Action<SignalFlows> action)
        {
            foreach (var direction in directions)
            {
                action(direction);
            }
        }
    }
}
