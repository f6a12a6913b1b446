/*
 * Contract that maps a TxChannel to its IDanteAudioSource and an RxChannel to its IDanteAudioDest.
 */
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteRouting.IO
{
    public interface ILooksUpAudioRoutablesByChannel
    {
        IDanteAudioSource LookupAudioSource(TxChannel txChannel);
        IDanteAudioDest LookupAudioDest(RxChannel rxChannel);
    }
}
