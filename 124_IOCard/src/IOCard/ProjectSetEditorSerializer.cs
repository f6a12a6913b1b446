/*
 * Maps each ADC switch parameter to a fixed register address and asks the card driver for one
 * memory word per switch, returning them keyed by parameter id.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
	/// <summary>
	/// Only addresses 34 to 38 are used in this file; each is passed on to the driver as a register
	/// number.
	/// </summary>
	internal enum AdcRegisterAddress
	{
		Address0		=  0,
		Address2		=  2,
		Address18		= 18,

		PhantomPower	= 34,
		Attention		= 35,
		Pad				= 36,
		HpfIn			= 37,
		Limiter			= 38,

		Address49		= 49,
		Address50		= 50,
		Address51		= 51,
		Address52		= 52,
		Address53		= 53,
		Address54		= 54,
	}

	internal struct AdcSwitchRegister
	{
		private readonly AdcRegisterAddress	address;
		private readonly Adc.ParameterId	parameterId;
		private readonly bool				inverted;

		private AdcSwitchRegister(AdcRegisterAddress address, Adc.ParameterId parameterId, bool inverted)
		{
			this.address		= address;
			this.parameterId	= parameterId;
			this.inverted		= inverted;
		}

		/// <summary>
		/// All five rows are non-inverted; ToDictionary throws ArgumentException if two rows share
		/// a parameter id, so each id may appear only once.
		/// </summary>
		private static readonly AdcSwitchRegister[] switches =
		{
			new AdcSwitchRegister(AdcRegisterAddress.PhantomPower,	Adc.ParameterId.PhantomPower,	false),
			new AdcSwitchRegister(AdcRegisterAddress.Attention,		Adc.ParameterId.Attention,		false),
			new AdcSwitchRegister(AdcRegisterAddress.Pad,			Adc.ParameterId.Pad,			false),
			new AdcSwitchRegister(AdcRegisterAddress.HpfIn,			Adc.ParameterId.HpfIn,			false),
			new AdcSwitchRegister(AdcRegisterAddress.Limiter,		Adc.ParameterId.Limiter,		false),
		};

		public AdcRegisterAddress					Address		=> address;
		public Adc.ParameterId						ParameterId	=> parameterId;
		public bool									Inverted	=> inverted;

		/// <summary>
		/// Each row's parameter name string, address and inverted flag are passed to the driver,
		/// and the last argument is always false.
		/// </summary>
		public static Dictionary<Adc.ParameterId, WordInMemory> CreateWords(CardDriver driver)
			=> switches.ToDictionary
			(
				x => x.ParameterId,
				x => driver.CleanDialogAndReplaceBuilder(x.ParameterId.ToString(), x.Address, x.Inverted, false)
			);
	}
}
