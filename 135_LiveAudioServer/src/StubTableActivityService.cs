/*
 * Maps a signal flow to the word used in status messages: out to net gives "outputs" and in from
 * net gives "inputs". Any other value, including None, throws ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    public static class StubTableActivityService
    {
        public static string BuildMemory(this SignalFlows signalFlow)
        {
            switch (signalFlow)
            {
                case SignalFlows.OutToNet:
                    return "outputs";
                case SignalFlows.InFromNet:
                    return "inputs";
                default:
                    throw new ArgumentOutOfRangeException(String.Format(@"Only {0} and {1} currently handled, received {2} instead.", SignalFlows.OutToNet.ToString(), SignalFlows.InFromNet.ToString(), signalFlow.ToString()));
            }
        }
    }
}
