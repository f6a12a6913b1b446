/*
 * Keeps one meter reading per slot, with a held peak and an overload flag. Writing SlotVal calls
 * the virtual OnSlotValChanged hook, where subclasses refresh peak and overload using Stopwatch
 * timestamps and hold durations from the shared MeterSettings singleton. ManuallyUpdatedFields
 * flags stop the automatic write of a value so a caller can set it instead.
 */
namespace PRIRORA.MeterSlotsLib;

using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.MeterSlotsLib;

internal class MeterSlot {
    /// <summary>
    /// A hold duration of exactly 11 counts as infinite.
    /// </summary>
    protected static bool PeakHoldInfinite
        => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11;

    /// <summary>
    /// Converts the hold duration from seconds to Stopwatch ticks: a Frequency of 10,000,000 and a
    /// duration of 2 give 20,000,000. An infinite hold uses int.MaxValue seconds, which an
    /// elapsed-time check in practice never exceeds.
    /// </summary>
    protected static double PeakHoldTicks 
        => Stopwatch.Frequency *
            (PeakHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);

    protected static bool OverloadHoldInfinite
        => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61;

    protected static double OverloadHoldTicks
        => Stopwatch.Frequency *
            (OverloadHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

    private ManuallyUpdatedFields manuallyUpdatedFields;

    public MeterSlot() {
    }

    public ManuallyUpdatedFields ManuallyUpdatedFields {
        get => manuallyUpdatedFields;
        set => manuallyUpdatedFields = value;
    }

    public const double DefaultSlotVal = double.NaN;
    private const double defaultPeakHoldVal = double.NaN;
    private const bool defaultOverload = false;
    private bool overload;
    private double slotVal = double.NaN;
    private double peakHoldVal = double.NaN;

    public double SlotVal {
        get => slotVal;
        internal set {
            // With the SlotVal flag set, the stored value stays unchanged, but the hook still runs
            // against it.
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal)) slotVal = value;
            OnSlotValChanged();
        }
    }

    public double PeakHoldVal {
        get => peakHoldVal; 
        internal set => peakHoldVal = value;
    }

    public bool Overload {
        get => overload; 
        internal set => overload = value;
    }

    protected virtual void OnSlotValChanged() {
    }

    public void Reset() {
        // SlotVal goes first because its setter runs the hooks, which may write the peak and
        // overload; the next two lines overwrite those writes.
        SlotVal = double.NaN;
        PeakHoldVal = double.NaN;
        Overload = defaultOverload;
    }
}

internal class PeakOverloadMeterSlot : MeterSlot {
    private long peakHoldTimestamp;
    private long overloadTimestamp;

    public PeakOverloadMeterSlot() {}

    protected override void OnSlotValChanged() {
        base.OnSlotValChanged();
        if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) UpdatePeakHold();
        if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload)) UpdateOverload();
    }

    private void UpdatePeakHold() {
        // A NaN reading fails the comparison and replaces the peak only when none is held or the
        // hold has expired.
        if (SlotVal > PeakHoldVal || double.IsNaN(PeakHoldVal) || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks) {
            PeakHoldVal = SlotVal;
            peakHoldTimestamp = Stopwatch.GetTimestamp();
        }
    }

    private void UpdateOverload() {
        // A lower reading clears the flag only after the hold time has passed since the last
        // reading at or above 1.
        if (SlotVal >= 1) {
            Overload = true;
            overloadTimestamp = Stopwatch.GetTimestamp();
        } else {
            if (Overload && Stopwatch.GetTimestamp() - overloadTimestamp > OverloadHoldTicks) Overload = false;
        }
    }
}

internal class PeakMeterSlot : MeterSlot {
    private long peakHoldTimestamp;

    public PeakMeterSlot() {
    }

    protected override void OnSlotValChanged() {
        base.OnSlotValChanged();
        if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) UpdatePeakHold();
    }

    private void UpdatePeakHold() {
        if (SlotVal > PeakHoldVal || double.IsNaN(PeakHoldVal) || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks) {
            PeakHoldVal = SlotVal;
            peakHoldTimestamp = Stopwatch.GetTimestamp();
        }
    }
}
