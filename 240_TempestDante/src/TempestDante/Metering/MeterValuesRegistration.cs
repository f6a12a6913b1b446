/*
 * Registers one metering profile with MeterSlots and keeps the value cache it returns. The static
 * constructor builds the profile once: MeterDomain.Audio, instance 1, 8192 slots, SignalFormat
 * fixed16_16_Le, with overloads latched. Every new instance registers that same profile again.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using System.Runtime.ExceptionServices;

namespace TempestDante.Metering
{
	internal sealed class MeterValuesRegistration
	{
		public const MeterDomain Domain = MeterDomain.Audio;

		public const short DomainInstance = 1;

		public const int SlotCount = 8192;

		private static readonly MeteringProfile profile;

		private readonly MeterValuesCache meterValues;

		public MeterValuesCache MeterValues
		{
			get
			{
				return meterValues;
			}
		}

		static MeterValuesRegistration()
		{
			// These literals repeat Domain, DomainInstance and SlotCount, so changing a constant
			// alone does not change the profile.
			MeteringProfile meteringProfile = new MeteringProfile(MeterDomain.Audio, (short)1, 8192, 1);
			meteringProfile.SignalFormat = SignalFormat.fixed16_16_Le;
			meteringProfile.LatchOverloads = true;
			MeterValuesRegistration.profile = meteringProfile;
		}

		internal MeterValuesRegistration()
		{
			meterValues = MeterSlots.RegisterMetering(MeterValuesRegistration.profile);
		}
	}
}
