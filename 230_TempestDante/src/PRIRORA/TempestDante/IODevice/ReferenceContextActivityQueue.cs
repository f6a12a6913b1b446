/*
 * Abstract disposable base for audio channel providers: subclasses must supply Dispose, while both
 * explicitly implemented channel lists throw NotSupportedException for any caller reaching them
 * through the interface.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
   internal abstract class ReferenceContextActivityQueue : IProvidesAudioChannelDrivers, IDisposable
   {
      #region IDisposable Members

      public abstract void Dispose();

      #endregion

      #region Protected Member Functions

      protected ReferenceContextActivityQueue()
      {
      }

      #endregion

      #region IProvidesAudioChannelDrivers Members

      IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels => throw new NotSupportedException();

      IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels => throw new NotSupportedException();
      #endregion
   }
}
