/*
 * Runs a given action once for each flow, Primary then Secondary.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    static class DomainTokenDirectoryManager
    {
        static readonly SignalFlows[] flows = new[] { SignalFlows.Primary, SignalFlows.Secondary };

        public static void ReplaceDomain(Action<SignalFlows> action)
        {
            foreach (var flow in flows)
            {
                // An exception from the action skips any remaining flow.
                action.Invoke(flow);
            }
        }
    }
}
