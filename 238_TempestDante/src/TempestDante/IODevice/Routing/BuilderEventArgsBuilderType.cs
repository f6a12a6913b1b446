/*
 * Abstract base that satisfies ILooksUpAudioRoutablesByChannel without supporting it: both lookups
 * are explicit interface implementations that throw NotSupportedException, so they can be reached
 * only through the interface and every call fails.
 */
using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal abstract class BuilderEventArgsBuilderType : ILooksUpAudioRoutablesByChannel
    {
        protected BuilderEventArgsBuilderType() { }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        IDanteAudioSource ILooksUpAudioRoutablesByChannel.LookupAudioSource(TxChannel parentName)
        {
            // Thrown for any channel, null included.
            throw new NotSupportedException();
        }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        IDanteAudioDest ILooksUpAudioRoutablesByChannel.LookupAudioDest(RxChannel parentName)
        {
            throw new NotSupportedException();
        }
    }
}
