/*
 * Holds the current level, peak-hold and overload state of every meter in one domain, as a fixed
 * grid of MeterSlot objects sized and created from a MeteringProfile. Writers call UpdateMeter,
 * and readers use the Get methods, usually through MeterSlots. Every access first checks the
 * profile's range. Out-of-range requests are logged and answered with a neutral value (0, zeros,
 * null or false) instead of throwing. When the profile latches overloads, an overload stays set
 * until ResetLatchedOverload clears it, and each latch raises LatchedOverloadActivated.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.MeterSlotsLib
{
    public class MeterValuesCache : IStoresMeterValues
    {
        #region Nested Structs

        /// <summary>
        /// This is an immutable value copy of one slot, so later updates to the slot do not change
        /// a snapshot already returned.
        /// </summary>
        public struct MeterSlotContents
        {
            private readonly double level;
            private readonly double peak;
            private readonly bool overload;

            public MeterSlotContents(double level, double peak, bool isOverload)
            {
                this.level = level;
                this.peak = peak;
                overload = isOverload;
            }

            public double Level
            {
                get { return level; }
            }

            public double Peak
            {
                get { return peak; }
            }

            public bool IsOverload
            {
                get { return overload; }
            }
        }

        #endregion

        private readonly MeteringProfile meteringProfile;


        /// <summary>
        /// The grid is indexed [meterType, meterNum]. Its size is fixed at construction from
        /// MaxTypes and MaxSlots and never changes.
        /// </summary>
        private readonly MeterSlot[,] meterValues;

        private const int OVERLOAD_LATCHED = 0;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MeterValuesCache");

        private EventHandler<MeterEntryEventArgs> latchedOverloadActivated;
        /// <summary>
        /// Custom accessors let subscribers be added and removed from several threads without
        /// taking a lock.
        /// </summary>
        public event EventHandler<MeterEntryEventArgs> LatchedOverloadActivated
        {
            add
            {
                EventHandler<MeterEntryEventArgs> initialValue;
                EventHandler<MeterEntryEventArgs> assumedValue;

                do
                {
                    // Delegates are immutable, so a new combined list is built and swapped in only
                    // if the field still holds the value read. If another thread changed it in
                    // between, the loop retries, so no concurrent subscription is lost.
                    assumedValue = latchedOverloadActivated;
                    var newValue = (EventHandler<MeterEntryEventArgs>)Delegate.Combine(assumedValue, value);

                    initialValue = Interlocked.CompareExchange(ref latchedOverloadActivated, newValue, assumedValue);
                } while (initialValue != assumedValue);
            }
            remove
            {
                EventHandler<MeterEntryEventArgs> initialValue;
                EventHandler<MeterEntryEventArgs> assumedValue;

                do
                {
                    // This uses the same compare-and-retry scheme. Removing a handler that was
                    // never added leaves the list unchanged.
                    assumedValue = latchedOverloadActivated;

                    var newValue = (EventHandler<MeterEntryEventArgs>)Delegate.Remove(assumedValue, value);

                    initialValue = Interlocked.CompareExchange(ref latchedOverloadActivated, newValue, assumedValue);
                } while (initialValue != assumedValue);
            }
        }


        /// <summary>
        /// Creates up front a value holder for every meter type and slot of the metering profile.
        /// </summary>
        public MeterValuesCache(MeteringProfile meteringProfile)
        {
            this.meteringProfile = meteringProfile;
            // The factory is invoked once per cell. For example, a profile with 4 types and 64
            // slots calls it 256 times.
            Func<MeterSlot> makeNewSlot = meteringProfile.GetMeterSlotFactory();

            meterValues = new MeterSlot[meteringProfile.MaxTypes, meteringProfile.MaxSlots];
            for (var i = 0; i < meteringProfile.MaxTypes; i++)
            {
                for (var j = 0; j < meteringProfile.MaxSlots; j++)
                {
                    meterValues[i, j] = makeNewSlot();
                }
            }
        }

        public MeteringProfile MeteringProfile
        {
            get { return meteringProfile; }
        }

        public SignalFormat SignalFormat
        {
            get { return MeteringProfile.SignalFormat; }
        }

        #region IStoresMeterValues

        public MeterDomain Domain
        {
            get { return MeteringProfile.DomainId; }
        }

        /// <summary>
        /// Applies Reset to every slot of every type.
        /// </summary>
        public void Reset()
        {
            for (var i = 0; i < meteringProfile.MaxTypes; i++)
            {
                for (var j = 0; j < meteringProfile.MaxSlots; j++)
                {
                    meterValues[i, j].Reset();
                }
            }
        }

        public void Reset(short meterType, int firstSlot = 0, int? lastSlot = null)
        {
            // An invalid meter type is logged and resets nothing.
            if (meterType >= 0 && meterType < meteringProfile.MaxTypes)
            {
                // A null lastSlot means resetting through the final slot; with 64 slots that is
                // slot 63.
                lastSlot = lastSlot ?? meteringProfile.MaxSlots - 1;
                // Both ends must be within 0..MaxSlots-1. A firstSlot greater than lastSlot passes
                // this check, and the loop then resets nothing.
                if (firstSlot >= 0 && firstSlot < meteringProfile.MaxSlots &&
                    lastSlot >= 0 && lastSlot < meteringProfile.MaxSlots)
                {
                    for (var j = firstSlot; j <= lastSlot; j++)
                    {
                        meterValues[meterType, j].Reset();
                    }
                    return;
                }
                // A bad range is logged, and no slot is reset, not even the valid part.
                Log.TraceEvent(TraceEventType.Error,
                               $"Reset received invalid slot range {firstSlot}..{lastSlot}");
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error,
                               $"Reset received invalid meterType {meterType}");
            }
        }


        public void ResetPeakHold(MeterEntry meterEntry)
        {
            // Out-of-range entries are ignored here without a log entry, unlike the other
            // accessors.
            if (meteringProfile.MeterSpecificationIsInRange(meterEntry))
            {
                meterValues[meterEntry.MeterType, meterEntry.MeterNum].ResetPeakHold();
            }
        }

        /// <summary>
        /// Returns the value in the level field (not the peak value) in the specified slot.
        /// </summary>
        public double GetRawMeterValue(MeterEntry meterEntry)
        {
            if (meteringProfile.MeterSpecificationIsInRange(meterEntry))
            {
                return meterValues[meterEntry.MeterType, meterEntry.MeterNum].SlotVal;
            }
            Log.TraceEvent(TraceEventType.Error, 0, "GetRawMeterValue({0}): meter specification is out of range.",
                           meterEntry);
            return 0.0;
        }

        /// <summary>
        /// Returns the values in the level and peak fields of the specified slot in a
        /// two-element array where the level is element 0 and peak is element 1,
        /// </summary>
        public double[] GetRawAndPeakMeterValue(MeterEntry meterEntry)
        {
            if (meteringProfile.MeterSpecificationIsInRange(meterEntry))
            {
                var meterValue = meterValues[meterEntry.MeterType, meterEntry.MeterNum];
                var meterValueFiltered = meterValue;
                return new[] { meterValueFiltered.SlotVal, meterValueFiltered.PeakHoldVal };
            }
            Log.TraceEvent(TraceEventType.Error, 0, "GetRawAndPeakMeterValue({0}): meter specification is out of range.",
                           meterEntry);
            // Two zeros are returned instead of null, so callers can always read both elements.
            return new double[2];
        }

        /// <summary>
        /// Gets an object containing the 3 possible values held for a particular slot: level, peak and 
        /// the latched overload state.
        /// </summary>
        public MeterSlotContents? GetRawPeakOverloadValue(MeterEntry meterEntry)
        {
            if (meteringProfile.MeterSpecificationIsInRange(meterEntry))
            {
                var meterValue = meterValues[meterEntry.MeterType, meterEntry.MeterNum];
                var meterValueFiltered = meterValue;
                return new MeterSlotContents(meterValueFiltered.SlotVal, meterValueFiltered.PeakHoldVal,
                                             meterValueFiltered.Overload);
            }
            Log.TraceEvent(TraceEventType.Error, 0, "GetRawAndPeakMeterValue({0}): meter specification is out of range.",
                           meterEntry);
            // Null here means out of range. MeterSlots also returns null for an unknown domain, so
            // a caller of that wrapper cannot tell the two cases apart.
            return null;
        }

        public bool GetMeterOverload(MeterEntry meterEntry)
        {
            if (meteringProfile.MeterSpecificationIsInRange(meterEntry))
            {
                var meterValue = meterValues[meterEntry.MeterType, meterEntry.MeterNum];
                return meterValue.Overload;                
            }
            Log.TraceEvent(TraceEventType.Error, 0, "GetMeterOverload({0}): meter specification is out of range.",
                            meterEntry);
            return false;
        }

        /// <summary>
        /// Resets the specified slot's latched overload state.
        /// </summary>
        /// <param name="meterType">Type of the meter.</param>
        /// <param name="slot">The slot.</param>
        /// <returns> returns false if MeteringProfile.LatchOverloads is false
        /// or if the specified index is out of range. </returns>
        public bool ResetLatchedOverload(short meterType, int slot)
        {
            // The range is checked before the latching mode, so a bad slot is logged even when
            // latching is off.
            if (!meteringProfile.MeterSpecificationIsInRange(meterType, slot, 0))
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                               "ResetLatchedOverload({0}, {1}): slot specification is out of range.", meterType, slot);
                return false;
            }
            // Without latching, UpdateMeter writes the overload directly on every update, so there
            // is nothing to clear, and the slot is left untouched.
            if (!meteringProfile.LatchOverloads)
            {
                return false;
            }
            meterValues[meterType, slot].Overload = false;
            return true;
        }

        /// <summary>
        /// Sets other meter fields explicitly and requested values implicitly.
        /// </summary>
        public void UpdateMeter(short meterType, int slot, double signalValue,
                                double? peak, bool? overload,
                                double peakHoldDuration, double overloadDuration)
        {
            if (meteringProfile.MeterSpecificationIsInRange(meterType, slot, 0))
            {
                var meterValue = meterValues[meterType, slot];
                // Indicate that the auto-held value is being bypassed by external method

                if (peak.HasValue)
                {
                    // These flags are only ever added here and are never cleared in this class, so
                    // a slot stays marked once an explicit peak or overload has been supplied.
                    meterValue.ManuallyUpdatedFields |= ManuallyUpdatedFields.PeakHoldVal;
                }
                if (overload.HasValue)
                {
                    meterValue.ManuallyUpdatedFields |= ManuallyUpdatedFields.Overload;
                }

                // Explicit peak and overload values are written after Update so they take
                // precedence over what it derived from signalValue.
                meterValue.Update(signalValue, peakHoldDuration, overloadDuration);
                if (peak.HasValue)
                {
                    meterValue.PeakHoldVal = peak.Value;
                }
                if (overload.HasValue)
                {
                    // An explicit overload goes through ApplyOverload so that latching and the
                    // event are honoured.
                    ApplyOverload(meterValue, meterType, slot, overload.Value);
                }
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "UpdateFullMeter({0}, {1}, {2}, {3}): slot specification is out of range",
                               meterType, slot, signalValue, overload);
            }
        }
        #endregion

        private void ApplyOverload(MeterSlot meterValueGroup,
                                     short meterType, int slot, bool overloadOn)
        {
            // Without latching, the overload follows each supplied value, both on and off.
            if (!meteringProfile.LatchOverloads)
            {
                meterValueGroup.Overload = overloadOn;
            }
            else
            {
                // With latching, only a false-to-true transition has an effect. False inputs are
                // ignored, so the flag stays set until ResetLatchedOverload, and the event fires
                // once per latch.
                if (overloadOn && !meterValueGroup.Overload)
                {
                    meterValueGroup.Overload = true;
                    // The field is read once into a local, so the check and the call see the same
                    // delegate.
                    var handler = latchedOverloadActivated;
                    if (handler != null)
                    {
                        // Handlers run synchronously on the thread calling UpdateMeter, and an
                        // exception they throw propagates to that caller.
                        handler(this, new MeterEntryEventArgs(new MeterEntry(Domain, meterType, slot)));
                    }
                }
            }
        }

        public void Show(string preamble)
        {
            // Prints the subscriber count and the profile for diagnostics.
            Console.WriteLine(preamble + "LatchedOverloadActivated: " +
                (latchedOverloadActivated ==  null ? "zero" : latchedOverloadActivated.GetInvocationList().Length.ToString(CultureInfo.InvariantCulture)) +
                " subscribers.");

            Console.WriteLine($"{preamble}Metering Profile: {meteringProfile}");
        }
    }
}
