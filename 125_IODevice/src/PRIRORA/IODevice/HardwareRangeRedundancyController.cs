/*
 * Turns per-port redundancy requests into a full array of settable states and pushes the whole
 * array to the hardware applier. The array is sized when an applier is assigned. Each request maps
 * a port index to a primary/secondary pair, sets the primary entry, also sets the secondary when
 * the applier works in pairs, then applies everything under one lock.
 */
namespace PRIRORA.IODevice;

using System;

using PRIRORA.NetworkTypes.Redundancy;

public sealed class HardwareRangeRedundancyController : RedundancyController {
    private bool[] newStates;

    /// <summary>Lock for thread safety.</summary>
    private readonly object objLock = new object();

    public HardwareRangeRedundancyController() { }

    protected override void HandleObtainedHardwareRedundancyApplier() {
        base.HandleObtainedHardwareRedundancyApplier();
        // Reallocated for each new applier, so all entries start false and the length matches
        // NumSettableStates.
        newStates = new bool[NumSettableStates];
    }

    public bool SetIsRedundancyEnabledPerPortIndex(int index, bool isRedundancyEnabled) {
        lock (objLock) {
            if (HardwareRedundancyApplier == null) {
                // Before any applier is assigned, requests are refused with false.
                return false; //EARLY OUT: no applier, no setting of hardware state.
            }

            var indicesPair = HardwareRedundancyApplier.GetPrimarySecondaryPortIndicesPair(index);
            // For example, if the pair is (4, 5) with eight settable states and pairing is on,
            // entries 4 and 5 both take the requested value before the array is applied.
            SetPrimaryNewState(isRedundancyEnabled, indicesPair);
            SetSecondaryNewState(isRedundancyEnabled, indicesPair);
            SetNewHardwareRedundancyState();
            return true;
        }
    }

    private void SetPrimaryNewState(bool isRedundancyEnabled, PrimarySecondaryPortIndicesPair indicesPair) {
        var primaryIndex = indicesPair.PrimaryIndex;
        if (!IndexSpecifiesValidSettableState(primaryIndex)) {
            throw new ArgumentOutOfRangeException("indicesPair", "PrimaryIndex variable with value " + primaryIndex + " is out of range.");
        }
        // If the secondary index later fails validation, this entry stays changed in newStates but
        // nothing is applied until the next successful request.
        newStates[primaryIndex] = isRedundancyEnabled;
    }

    private void SetSecondaryNewState(bool isRedundancyEnabled, PrimarySecondaryPortIndicesPair indicesPair) {
        if (!HardwareRedundancyApplier.SetsRedundancyInPairs) {
            return;
        }

        var secondaryIndex = indicesPair.SecondaryIndex;
        if (!IndexSpecifiesValidSettableState(secondaryIndex)) {
            throw new ArgumentOutOfRangeException("indicesPair", "SecondaryIndex variable with value " + secondaryIndex + " is out of range.");
        }
        newStates[secondaryIndex] = isRedundancyEnabled;
    }

    private void SetNewHardwareRedundancyState() {
        HardwareRedundancyApplier.ApplyRedundantStatesToHardware(newStates);
    }
}
