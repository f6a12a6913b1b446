/*
 * Declares lookups that turn a transmit channel into an audio source and a receive channel into a
 * destination.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal interface IDanteChannelMapper
    {
        IDanteAudioSource GetSource(TxChannel channel);

        IDanteAudioDest GetDestination(RxChannel channel);
    }
}
