/*
 * Lists the two Dante signal flows so that callers can build one object per direction.
 */
namespace LiveAudioServer {
    using System;

    internal static class DanteSignalFlows {

        private static readonly PRIRORA.SolraLor.SignalFlows[] all =
        {
            PRIRORA.SolraLor.SignalFlows.HosttoCore,
            PRIRORA.SolraLor.SignalFlows.CoretoHost
        };

        public static void ForEach(System.Action<PRIRORA.SolraLor.SignalFlows> action) {
            // Runs the action in array order, HosttoCore first and then CoretoHost.
            foreach (PRIRORA.SolraLor.SignalFlows signalFlow in DanteSignalFlows.all) {
                action(signalFlow);
            }
        }
    }
}
