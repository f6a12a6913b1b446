/*
 * Holds the two Dante signal directions, TxOut and then RxIn. ForEach calls the given action once
 * for each direction, in that order.
 */
using PRIRORA.SolraLor;
using System;

namespace LiveAudioServer
{
    static class DanteDirections
    {
        private static readonly SignalFlows[] directions = new SignalFlows[2]
        {
            SignalFlows.TxOut,
            SignalFlows.RxIn
        };

        public static void ForEach(Action<SignalFlows> action)
        {
            foreach (SignalFlows signalFlows in DanteDirections.directions)
                action(signalFlows);
        }
    }
}
