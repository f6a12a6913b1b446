/*
 * Describes the limits of one meter domain: its meter type, slot and leg counts, plus a signal
 * format and an overload-latching flag, both of which can be set after construction. The range
 * checks test an entry, or a type, slot and leg, against those limits. GetMeterSlotFactory uses
 * the signal format to choose which MeterSlot class new slots are built as.
 */
using System;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace PRIRORA.MeterSlotsLib
{
    /******************************************************************************
    *
    *  MeteringProfile
    *
    *  Stores information about what number of slots, legs and types are permitted
    *  for a given meter domain, and that are shared across all meter UI elements.
    *
    *  Other configured values (held in the MeterSettings singleton) include attack
    *  and release rates and the peak hold and overload durations.
    *
    *****************************************************************************/

    public class MeteringProfile
    {
        private readonly MeterDomain _domainId;
        private readonly short _maxTypes;
        private readonly int _maxSlots;
        private readonly int _maxLegs;

        private SignalFormat _signalFormat;
        private bool _latchOverloads;

        public MeteringProfile(MeterDomain domainId, short maxTypes, int maxSlots, int maxLegs)
        {
            _domainId = domainId;
            _maxTypes = maxTypes;
            _maxSlots = maxSlots;
            _maxLegs  = maxLegs;
            // New profiles start as Linear, so unless this is changed their factory builds
            // PeakOverloadMeterSlot instances; LatchOverloads starts false.
            SignalFormat = SignalFormat.Linear;
        }

        public MeterDomain DomainId
        {
            get { return _domainId; }
        }

        public short MaxTypes
        {
            get { return _maxTypes; }
        }

        public int MaxSlots
        {
            get { return _maxSlots; }
        }

        public int MaxLegs
        {
            get { return _maxLegs; }
        }

        public SignalFormat SignalFormat
        {
            get { return _signalFormat; }
            set { _signalFormat = value; }
        }

        public bool LatchOverloads
        {
            get { return _latchOverloads; }
            set { _latchOverloads = value; }
        }

        public bool MeterSpecificationIsInRange(MeterEntry meterEntry)
        {
            // The limits are exclusive upper bounds: with MaxSlots 8, slot numbers 0 to 7 pass and
            // 8 fails. Only the upper bound is tested; the overload below applies the same rule to
            // separate values.
            return meterEntry.MeterType < _maxTypes && meterEntry.MeterNum < _maxSlots && meterEntry.MeterLeg < _maxLegs;
        }

        public bool MeterSpecificationIsInRange(short type, int slot, int leg)
        {
            return type < _maxTypes && slot < _maxSlots && leg < _maxLegs;
        }
        
        internal Func<MeterSlot> GetMeterSlotFactory()
        {
            // The format is read when the factory is requested, not when it runs, so a later
            // change to SignalFormat does not affect factories already handed out. Each call of a
            // returned factory builds a new slot.
            switch (SignalFormat)
            {
                case SignalFormat.Logarithmic:
                    return () => new PeakMeterSlot();
                    
                case SignalFormat.Linear:
                    return () => new PeakOverloadMeterSlot();
                    
                default:
                    return () => new MeterSlot();
            }
        }
    }
}
