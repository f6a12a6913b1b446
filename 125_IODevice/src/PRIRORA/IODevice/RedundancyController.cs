/*
 * Holds the hardware redundancy applier and checks status reports against it before raising them
 * as events. Assigning the applier captures its reported and settable state counts, then calls the
 * HandleObtainedHardwareRedundancyApplier hook, so subclasses see the new counts. Reports whose
 * index is outside the reported count throw; the others raise ReceivedUpdateFromHardware.
 */
namespace PRIRORA.IODevice;

using System;

using PRIRORA.NetworkTypes.Redundancy;

public class RedundancyController {

    /// <summary>How many states are being reported by hardware (C/C++).</summary>
    private int numReportedStates;

    /// <summary>How many states are being set by this controller in hardware (C/C++).</summary>
    private int numSettableStates;

    /// <summary>
    /// Hardware redundancy applier, which allows me to do stuff with hardware.
    /// </summary>
    private IAppliesRedundancyToHardware hardwareRedundancyApplier;

    public IAppliesRedundancyToHardware HardwareRedundancyApplier {
        get => hardwareRedundancyApplier;
        set {
            hardwareRedundancyApplier = value;
            numReportedStates = hardwareRedundancyApplier.NumReportedStatuses;
            NumSettableStates = HardwareRedundancyApplier.NumSettableStates;
            // Called last, so overrides such as array sizing can rely on NumSettableStates already
            // holding the new applier's count.
            HandleObtainedHardwareRedundancyApplier();
        }
    }

    public int NumSettableStates {
        get => numSettableStates;
        private set => numSettableStates = value;
    }

    /// <summary>
    /// Valid indices run from 0 to numReportedStates - 1; until an applier is assigned the count is
    /// 0, so every index fails.
    /// </summary>
    protected bool IndexSpecifiesValidReportedStatus(int index) => index >= 0 && index < numReportedStates;

    protected bool IndexSpecifiesValidSettableState(int index) => index >= 0 && index < NumSettableStates;

    protected virtual void HandleObtainedHardwareRedundancyApplier() { }

    public void ProcessRedundancyStatusReportedByHardware(RedundancyRank dspCoreRedundancyRank, int index, RedundancyStatus redundancyStatus) {
        if (!IndexSpecifiesValidReportedStatus(index)) {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        OnReceivedUpdateFromHardware(new RedundancyStatusEventArgs(dspCoreRedundancyRank, index, redundancyStatus));
    }

    public event EventHandler<RedundancyStatusEventArgs> ReceivedUpdateFromHardware;

    private void OnReceivedUpdateFromHardware(RedundancyStatusEventArgs e) {
        ReceivedUpdateFromHardware?.Invoke(this, e);
    }
}
