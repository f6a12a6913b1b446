/*
 * Registers one metering profile with MeterSlots when the container first builds this part and
 * exposes the returned values cache; because the part is shared, registration happens once per
 * container.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Singleton class owning the registered metering profile and its meter values cache.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MeteringProfileRegistration
    {
        public const MeterDomain Domain = (MeterDomain) Channel.Meter;
        public const Int16 ProfileIndex = 1;
        public const Int32 SlotCount = 8192;
        /// <summary>
        /// The initializer repeats the Domain, ProfileIndex and SlotCount values as literals, so
        /// changing a constant alone does not change the registered profile; 8192 slots matches the
        /// 0 to 8191 range in SlotNumbers.
        /// </summary>
        private static readonly MeteringProfile Profile = new MeteringProfile((MeterDomain) Channel.Meter, 1, 8192)
        {
            SignalFormat = SignalFormat.AdWord,
            LatchOverloads = true
        };

        private readonly MeterValuesCache meterValuesCache;


        [ImportingConstructor]
        private MeteringProfileRegistration()
        {
            // Registering in the constructor means the cache is set before any caller can read
            // ValuesCache.
            meterValuesCache = MeterSlots.RegisterMetering(Profile);
        }


        public MeterValuesCache ValuesCache
        {
            get
            {
                return meterValuesCache;
            }
        }
    }
}
