/*
 * Abstract base that implements ILooksUpAudioRoutablesByChannel explicitly, with all three members
 * throwing NotSupportedException, so any lookup made through the interface on a derived instance
 * fails unless the derived class reimplements the interface.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.DanteRouting
{
    abstract class BitmapProvider : ILooksUpAudioRoutablesByChannel
    {
        RoutingDeviceAudioSourcesAndDests ILooksUpAudioRoutablesByChannel.GetAudioSourcesAndDests(RoutingDevice device)
        {
            throw new NotSupportedException();
        }

        IDanteAudioSource ILooksUpAudioRoutablesByChannel.LookupAudioSource(TxChannel txChannel)
        {
            throw new NotSupportedException();
        }

        IDanteAudioDest ILooksUpAudioRoutablesByChannel.LookupAudioDest(RxChannel rxChannel)
        {
            throw new NotSupportedException();
        }
    }
}
