namespace PRIRORA.IODevice;

using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes.IODevice;

/// <summary>
/// Manages the update process for signal lock status of local ports.
/// </summary>
public sealed class HardwareRangeSignalLockUpdateHandler {

    private Dictionary<RedundancyRank, bool[]> locks;

    /// <summary>
    /// How many signal lock summaries with which to contend.
    /// </summary>
    public int StatusCount {
        // Setting this discards every stored lock state and reallocates one array of the given
        // size per RedundancyRank, all unlocked.
        get => size;
        set {
            size = value;
            locks = new Dictionary<RedundancyRank, bool[]>();
            foreach (RedundancyRank row in Enum.GetValues(typeof(RedundancyRank)))
                locks.Add(row, new bool[size]);
        }
    }

    private int size;

    public HardwareRangeSignalLockUpdateHandler() { }

    public event EventHandler<SignalLockEventArgs> SignalLockStatusChanged;

    private void OnSignalLockStatusChanged(SignalLockEventArgs eventArgs) {
        SignalLockStatusChanged?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Broadcast status of all locks known with <see cref="RedundancyRank"/>, regardless of changes.
    /// </summary>
    public void ReAnnounceAllSignalLockStatuses(RedundancyRank dspCoreRedundancyRank) {
        // Emits one event per slot for that rank. Before StatusCount has been set, it emits
        // nothing.
        if (locks != null) {
            var rankLocks = locks[dspCoreRedundancyRank];
            for (var i = 0; i < rankLocks.Length; ++i) {
                var status = ConvertToSignalLockStatus(rankLocks[i]);
                OnSignalLockStatusChanged(new SignalLockEventArgs(dspCoreRedundancyRank, i, status));
            }
        }
    }

    /// <summary>
    /// Updates signal lock status based on a value reported by the hardware.
    /// This method just processes whatever status is reported by the hardware; it doesn't
    /// try to conserve changes and raises a status event for every report.
    /// </summary>
    /// <param name="index">Locks are from multiple sources.  The index says which is affected by status.</param>
    /// <param name="status">The value of the hardware lock signal.</param>
    /// <param name="dspCoreRedundancyRank">Which redundancy rank does the core report about?</param>
    public void ProcessStatusReportedByHardware(int index, bool status, RedundancyRank dspCoreRedundancyRank) {
        // Throws if StatusCount was never set, because locks is still null. The event fires even
        // when the status is unchanged.
        var rankLocks = locks[dspCoreRedundancyRank];
        // Valid range is 0..StatusCount-1.
        if (index < 0 || index >= rankLocks.Length) {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        rankLocks[index] = status;
        OnSignalLockStatusChanged(new SignalLockEventArgs(dspCoreRedundancyRank, index, ConvertToSignalLockStatus(status)));
    }

    private static PortLock ConvertToSignalLockStatus(bool generical_hardware_reported_signal_lock_status)
        => generical_hardware_reported_signal_lock_status ? PortLock.Locked : PortLock.Unlocked;
}
