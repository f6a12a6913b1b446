/*
 * Contract for a disposable device status tracker that raises StatusChanged, can be invalidated or
 * validated, and reports its query attempts and whether a status has arrived.
 */
using System;

namespace PRIRORA.DanteDotNet.Routing
{
    public interface IDeviceStatusHandler : IDisposable
    {
        #region Events

        event EventHandler StatusChanged;
        #endregion Events

        #region Methods

        void InvalidateStatus();

        void ValidateStatus();
        #endregion Methods

        #region Properties

        int StatusQueryAttempts { get; }

        bool HasReceivedStatus { get; }
        #endregion Properties
    }
}
