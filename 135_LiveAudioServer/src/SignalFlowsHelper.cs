using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    /// <summary>
    /// Helpers for the dual-domain resources usage publishers.
    /// </summary>
    internal static class SignalFlowsHelper
    {
        /// <summary>
        /// Order matters: publishers create input functions before output ones.
        /// </summary>
        private static readonly SignalFlows[] AllSignalFlows = { SignalFlows.Input, SignalFlows.Output }; // ordered: we want input first because our graph legends need it

        /// <summary>
        /// Runs the action once per flow, synchronously, in AllSignalFlows order.
        /// </summary>
        public static void ForEachSignalFlow( System.Action<SignalFlows> action )
        {
            foreach( var signalFlow in AllSignalFlows )
            {
                action( signalFlow );
            }
        }
    }
}
