/*
 * Keeps one meter-value store per MeterDomain in a static dictionary and forwards each read to the
 * store registered for the entry's DomainId. A domain gets its store either from RegisterMetering,
 * which builds a MeterValuesCache from a profile, or from RegisterExternalMeterValueStore, which
 * accepts any IStoresMeterValues. Registration has to happen before any read for that domain,
 * because the getters index the dictionary directly and throw KeyNotFoundException for an unknown
 * domain. GetRawPeakOverloadValue is the one getter that returns null in that case. Nothing here
 * removes or replaces a registration, so each store lasts as long as the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// Class hiding the details of retrieving meter values from a cache
    /// </summary>
    public static class MeterSlots
    {
        /// <summary>
        /// The registrations this class has handled. 
        /// </summary>
        private static readonly Dictionary<MeterDomain, IStoresMeterValues> meterValueStores 
                        = new Dictionary<MeterDomain, IStoresMeterValues>();

        public static MeterValuesCache RegisterMetering(MeteringProfile meteringProfile)
        {
            // Each domain may hold only one store, whichever method registered it, so a second
            // registration throws before anything is created or overwritten.
            if (meterValueStores.ContainsKey(meteringProfile.DomainId))
            {
                throw new ArgumentException("Specified metering clashes with a registration that has already occurred.");
            }
            MeterValuesCache meterValuesCache = new MeterValuesCache(meteringProfile);
            // The new cache is both kept as the domain's store and returned, so the caller can
            // write values into the same object that the readers here consult.
            meterValueStores[meteringProfile.DomainId] = meterValuesCache;

            return meterValuesCache;
        }

        public static void RegisterExternalMeterValueStore(MeterDomain meterDomain, IStoresMeterValues meterValueStore)
        {
            if (meterValueStores.ContainsKey(meterDomain))
            {
                throw new ArgumentException("Specified metering clashes with a registration that has already occurred.");
            }
            
            meterValueStores[meterDomain] = meterValueStore;
        }

        public static SignalFormat GetSignalFormat(MeterEntry meterEntry)
        {
            // The dictionary indexer throws KeyNotFoundException when the domain was never
            // registered.
            return meterValueStores[meterEntry.DomainId].SignalFormat;
        }

        public static double GetRawMeterValue(MeterEntry meterEntry)
        {
            // The store decides what an out-of-range type or slot yields; the cache returns 0.0.
            return meterValueStores[meterEntry.DomainId].GetRawMeterValue(meterEntry);
        }

        public static double[] GetRawAndPeakMeterValue(MeterEntry meterEntry)
        {
            return meterValueStores[meterEntry.DomainId].GetRawAndPeakMeterValue(meterEntry);
        }

        /// <summary>
        /// Unlike its neighbours, this returns null instead of throwing when the domain is
        /// missing; other exceptions raised by the store propagate.
        /// </summary>
        public static MeterValuesCache.MeterSlotContents? GetRawPeakOverloadValue(MeterEntry meterEntry)
        {
            try
            {
                return meterValueStores[meterEntry.DomainId].GetRawPeakOverloadValue(meterEntry);
            }
            catch (KeyNotFoundException)
            {
                // The missing domain is reported on the console, and null is given back instead of
                // an exception.
                Console.WriteLine("MeterSlots.GetRawPeakOverloadValue could not find key {0}", meterEntry.DomainId);
                return null;
            }        
        }

        public static bool GetMeterOverload(MeterEntry meterEntry)
        {
            return meterValueStores[meterEntry.DomainId].GetMeterOverload(meterEntry);
        }


        /// <summary>
        /// Returns the raw unscaled value of the specified DSP meter.
        /// </summary> 
        public static double GetRawDspMeterValueByIndex(int index, int meterType)
        {
            // This always reads from the Dsp domain. The int meterType is narrowed to short, so
            // values outside the short range wrap unless the code runs in a checked context.
            return meterValueStores[MeterDomain.Dsp].GetRawMeterValue(new MeterEntry((short) meterType, index));
        }
    }
}
