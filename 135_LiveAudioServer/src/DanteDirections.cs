/*
 * Lists the two Dante signal directions, transmit then receive, and runs an action for each; the
 * reporting classes build one function per direction.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using System;

namespace LiveAudioServer {
    internal static class DanteDirections {
        private static readonly SignalFlows[] Flows = new[] {
            SignalFlows.Transmit ,
            SignalFlows.Receive
        };

        public static void ForEach(Action<SignalFlows> action) {
            foreach(var flow in Flows) {
                action(flow);
            }
        }
    }
}
