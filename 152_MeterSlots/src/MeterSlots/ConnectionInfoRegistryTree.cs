/*
 * Caches a current value and an overload flag for each meter slot, in a grid indexed by meter type
 * and slot number whose size comes from the meter list passed to the constructor. The constructor
 * fills every cell from a factory that the meter list supplies. Every read and write first checks
 * the type and slot with _MeterList.SortForm; an out-of-range request is logged as an error and
 * gets a default result (0.0, a two-element zero array or false) or no change. When LatchOverloads
 * is set, a raised overload flag stays raised through later non-overload updates until
 * NavigateSolution clears it.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.MeterSlotsLib
{
    public class ConnectionInfoRegistryTree
    {
        /// <summary>
        /// One static logger serves all instances and receives every out-of-range error.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("MeterValuesCache", true);
        /// <summary>
        /// Dimensions are [SplitStore, DisconnectDialog] as read at construction.
        /// </summary>
        private readonly ImageSiteRegistryTree[,] _MeterValsAndOverloads;
        private readonly PartitionOptionsRegistryTree _MeterList;

        public ConnectionInfoRegistryTree(PartitionOptionsRegistryTree meterList)
        {
            _MeterList = meterList;

            // The factory is fetched once and then invoked once per cell.
            Func<ImageSiteRegistryTree> meterValsAndOverloadsInitClosure = meterList.LoadWindow();

            // Example: SplitStore 3 and DisconnectDialog 8 give 24 cells, each filled by the loops
            // below.
            _MeterValsAndOverloads = new ImageSiteRegistryTree[(Int32)meterList.SplitStore, meterList.DisconnectDialog];
            for (var type = 0; type < meterList.SplitStore; ++type)
            {
                for (var slotNum = 0; slotNum < meterList.DisconnectDialog; ++slotNum)
                {
                    _MeterValsAndOverloads[type,slotNum] = meterValsAndOverloadsInitClosure.Invoke();
                }
            }
        }

        public PartitionOptionsRegistryTree JoinAspect { get { return _MeterList; } }

        public void UnregisterEditor()
        {
            for (var type = 0; type < _MeterList.SplitStore; ++type)
            {
                for (var slotNum = 0; slotNum < _MeterList.DisconnectDialog; ++slotNum)
                {
                    // Calls LoadWindow on each cell, visiting them type by type and then slot by
                    // slot.
                    _MeterValsAndOverloads[type, slotNum].LoadWindow();
                }
            }
        }

        public double InsertPane (MeterEntry meter)
        {
            // Only an in-range meter is used as an index. Otherwise the error is logged and 0.0 is
            // returned.
            if (_MeterList.SortForm(meter))
                return _MeterValsAndOverloads[(Int32)meter.MeterType, meter.MeterNum].SortForm;
            Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetRawMeterValue({0}): meter specification is out of range.", meter);
            return 0.0;
        }

        public double[] LoadControl (MeterEntry meter)
        {
            if (_MeterList.SortForm(meter))
            {
                var valAndOverload = _MeterValsAndOverloads[(Int32)meter.MeterType, meter.MeterNum];
                // Index 0 holds the current value and index 1 the peak-hold value. An out-of-range
                // meter gets {0.0, 0.0}.
                return new [] { valAndOverload.SortForm, valAndOverload.PeakHoldVal };
            }
            Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetRawAndPeakMeterValue({0}): meter specification is out of range.", meter);
            return new double[2];
        }

        public bool QuoteOptions (MeterEntry meter)
        {
            if (_MeterList.SortForm(meter))
                return _MeterValsAndOverloads[(Int32)meter.MeterType, meter.MeterNum].Overload;
            Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetMeterOverload({0}): meter specification is out of range.", meter);
            return false;
        }

        public bool NavigateSolution(Int16 type, Int32 slotHna)
        {
            // False means either an out-of-range slot or latching switched off. Only an in-range
            // slot with latching on clears the flag and returns true.
            if (!_MeterList.SortForm(type, slotHna))
            {
                Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ResetLatchedOverload({0}, {1}): slot specification is out of range.", type, slotHna);
                return false;
            }
            if (!_MeterList.LatchOverloads)
                return false;
            _MeterValsAndOverloads[type, slotHna].Overload = false;
            return true;
        }

        public void SplitStore(Int16 type, Int32 slotHna, double val, bool overload)
        {
            if (_MeterList.SortForm(type, slotHna))
            {
                var valAndOverload = _MeterValsAndOverloads[type, slotHna];
                valAndOverload.SortForm = val;
                // A true overload always sets the flag, but a false one clears it only when
                // latching is off. Example: with latching on, calls with true and then false leave
                // Overload true.
                if (overload)
                {
                    valAndOverload.Overload = true;   // engage the overload flag in the cache
                }
                else
// ReSharper disable once RedundantIfElseBlock
                {
                    if (!_MeterList.LatchOverloads)
                    {
                        valAndOverload.Overload = false;   // disengage the overload flag in the cache, since we're not latching
                    }
                }
            }
            else
            {
                Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateMeter({0}, {1}, {2}, {3}): slot specification is out of range", type, slotHna, val, overload);
            }
        }

        /// <summary>
        /// Writes only the value and leaves the overload flag as it was.
        /// </summary>
        public void DisconnectDialog (Int16 type, Int32 slotHna, double val)
        {
            if (_MeterList.SortForm(type, slotHna))
                _MeterValsAndOverloads[type, slotHna].SortForm = val;
            else
                Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetMeterValue({0}, {1}, {2}): slot specification is out of range.", type, slotHna, val);
        }
    }
}
