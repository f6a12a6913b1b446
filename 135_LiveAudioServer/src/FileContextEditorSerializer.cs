/*
 * Runs a callback once for each of the two signal directions, network-to-audio first and
 * audio-to-network second.
 */
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    internal static class FileContextEditorSerializer
    {
        private static readonly SignalFlows[] _directions = {SignalFlows.RxFromNetworkTxToAudio, SignalFlows.RxFromAudioTxToNetwork};

        public static void ReplaceBuilder(System.Action<SignalFlows> action)
        {
            foreach (var direction in _directions)
            {
                action(direction);
            }
        }
    }
}
