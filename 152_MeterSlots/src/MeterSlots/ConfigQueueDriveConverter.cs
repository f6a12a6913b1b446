/*
 * Holds one meter slot's current level, held peak and overload flag, where NaN means no value yet.
 * Update writes the incoming level only when the SlotVal flag is absent from
 * ManuallyUpdatedFields. Peak and overload can be written only from inside the assembly, so
 * subclasses and related code must track them. SecondsToTicks helps that code turn hold durations
 * into Stopwatch ticks, and Reset and ResetPeakHold return values to their defaults.
 */
using System;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
    /******************************************************************************
    *
    *  This class is used to provide metering slots with information - e.g.
    *  peak level - that is not directly provided by IHardwareControllable.
    *
    *****************************************************************************/

    class MeterSlot
    {
        public const double SLOT_DEFAULT = double.NaN;
        private PRIRORA.MeterSlotsLib.ManuallyUpdatedFields _manuallyUpdatedFields = PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.None;
        private bool _overload;
        private double _slotVal = double.NaN;
        private double _peakHoldVal = double.NaN;
        private const Boolean OVERLOAD_DEFAULT = false;
        private const Double PEAK_DEFAULT = double.NaN;

        // Sets the slot value unless it is updated manually; derived classes may
        // override this to track further values.

        public virtual void Update(double slotVal, double peakHoldDuration, double overloadDuration)
        {
            // HasFlag tests only the SlotVal bit, so other manually updated fields do not block
            // this write.
            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.SlotVal))
            {
                SlotVal = slotVal;
            }
        }

        /// <summary>
        /// Scales seconds by Stopwatch.Frequency, the tick count per second. A pseudo-infinite
        /// duration is mapped to int.MaxValue seconds of ticks instead, which gives a finite count
        /// that tick comparisons can still use.
        /// </summary>
        protected static long SecondsToTicks(double seconds)
        {
            if (RealValueConstants.IsPseudoInfinity(seconds))
                return (long)(Stopwatch.Frequency * 2147483647D);

            return (long)(Stopwatch.Frequency * seconds);
        }

        /// <summary>
        /// Returns all three values to their defaults and leaves the manual-update flags as they
        /// are.
        /// </summary>
        public void Reset()
        {
            SlotVal = PEAK_DEFAULT;
            PeakHoldVal = PEAK_DEFAULT;
            Overload = OVERLOAD_DEFAULT;
        }

        /// <summary>
        /// Clears only the held peak, so the current level and the overload flag are kept.
        /// </summary>
        public void ResetPeakHold()
        {
            PeakHoldVal = PEAK_DEFAULT;
        }

        public PRIRORA.MeterSlotsLib.ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get { return _manuallyUpdatedFields; }
            set { _manuallyUpdatedFields = value; }
        }

        public double SlotVal
        {
            get { return _slotVal; }
            private set { _slotVal = value; }
        }

        public double PeakHoldVal
        {
            get { return _peakHoldVal; }
            internal set { _peakHoldVal = value; }
        }

        public bool Overload
        {
            get { return _overload; }
            internal set { _overload = value; }
        }
    }
}
