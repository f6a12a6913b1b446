/*
 * Registers one active-domain peak metering profile with MeterSlots when constructed and exposes
 * the cache that registration returns.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using System.CodeDom.Compiler;

namespace TempestDante.Metering
{
    internal sealed class MeteringRegistration
    {
        public const MeterDomain Domain = MeterDomain.Active;
        
        public const short Instance = 1;
        /// <summary>
        /// Evaluates to 8192.
        /// </summary>
        public const int Capacity = 8 * 1024;
        /// <summary>
        /// Built once and shared by every instance, so each constructor call registers this same
        /// profile.
        /// </summary>
        private static readonly MeteringProfile Profile = new MeteringProfile(
            Domain,
            Instance,
            Capacity)
        {
            SignalFormat = SignalFormat.Peak,

            LatchOverloads = true,
        };
        private readonly MeterValuesCache cache;

        internal MeteringRegistration()
        {
            cache = MeterSlots.RegisterMetering(Profile);
        }

        public MeterValuesCache Cache => cache;
    }
}
