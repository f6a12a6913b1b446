/*
 * Holds one ADC channel's name, gain and switch settings, and records in FieldsSet which of them
 * have been assigned, so that an explicit value can be told apart from a default. The six switch
 * booleans are packed into one ushort through GetSwitchState and SetSwitchState. Every public
 * setter also ORs its bit into FieldsSet. AppliedGain derives the effective gain from Gain,
 * HighSensitivity and Pad, and a deserialization callback folds a line-mode line gain into Gain.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract]
	[ProtoBuf.ProtoContract]
	public class AdcSettings : IHasName, IDeepCloneable
	{
		/// <summary>
		/// These bits are used only in FieldsSet, and their positions differ from SwitchParameters:
		/// LineMode is bit 3 here but bit 0 in the switch word, so the two enums must not be cast
		/// into each other.
		/// </summary>
		[Flags]
		[Obfuscation(Exclude = true)]
		public enum Fields : ushort
		{
			None = 0,
			Name = 1 << 0,
			MicGain = 1 << 1,
			LineGain = 1 << 2,
			LineMode = 1 << 3,
			PhantomPower = 1 << 4,
			Attention = 1 << 5,
			Pad = 1 << 6,
			Filter = 1 << 7,
			Limiter = 1 << 8
		}

		[Flags]
		[Obfuscation(Exclude = true)]
		private enum SwitchParameters : ushort
		{
			LineMode     = 1 << 0,
			PhantomPower = 1 << 1,
			Attention    = 1 << 2,
			Pad          = 1 << 3,
			Filter       = 1 << 4,
			Limiter      = 1 << 5
		}

		public const double PadGainOffset              = -20.0;
		public const double LowSensitivityGainOffset   = -15.1;

		/// <summary>
		/// The Gain setter flags both MicGain and LineGain, but MicGain is the one named here and
		/// the one DefinesAppliedGain tests.
		/// </summary>
		public const Fields GainField            = Fields.MicGain;
		public const Fields HighSensitivityField = Fields.LineMode;

		[DataMember]
		[ProtoBuf.ProtoMember(1)]
		private ushort m_switchParameters;
		[DataMember]
		[ProtoBuf.ProtoMember(2)]
		private double m_micGain;
		[DataMember]
		[ProtoBuf.ProtoMember(3)]
		private double m_lineGain;
		[DataMember]
		[ProtoBuf.ProtoMember(4)]
		private string m_name;
		[DataMember]
		[ProtoBuf.ProtoMember(5)]
		private Fields FieldsSet { get; set; }

		public AdcSettings()
		{
		}

		public string Name
		{
			get { return m_name; }
			set
			{
				m_name     = value;
				FieldsSet |= Fields.Name;
			}
		}

		public double Gain
		{
			get { return m_micGain; }
			set
			{
				// Mic and line gain are written together, so both read back the same value until
				// deserialization fills m_lineGain alone.
				m_micGain  = value;
				FieldsSet |= Fields.MicGain;
				m_lineGain = value;
				FieldsSet |= Fields.LineGain;
			}
		}

		public bool HighSensitivity
		{
			// The LineMode bit is stored inverted, so a set bit means low sensitivity.
			get { return !GetSwitchState(SwitchParameters.LineMode); }
			set
			{
				var setValue = !value;
				SetSwitchState(SwitchParameters.LineMode, setValue);
				FieldsSet |= Fields.LineMode;
			}
		}

		public bool PhantomPower
		{
			get { return GetSwitchState(SwitchParameters.PhantomPower); }
			set
			{
				SetSwitchState(SwitchParameters.PhantomPower, value);
				FieldsSet |= Fields.PhantomPower;
			}
		}

		public bool Attention
		{
			get { return GetSwitchState(SwitchParameters.Attention); }
			set
			{
				SetSwitchState(SwitchParameters.Attention, value);
				FieldsSet |= Fields.Attention;
			}
		}

		public bool Pad
		{
			get { return GetSwitchState(SwitchParameters.Pad); }
			set
			{
				SetSwitchState(SwitchParameters.Pad, value);
				FieldsSet |= Fields.Pad;
			}
		}

		public bool Filter
		{
			get { return GetSwitchState(SwitchParameters.Filter); }
			set
			{
				SetSwitchState(SwitchParameters.Filter, value);
				FieldsSet |= Fields.Filter;
			}
		}

		public bool Limiter
		{
			get { return GetSwitchState(SwitchParameters.Limiter); }
			set
			{
				SetSwitchState(SwitchParameters.Limiter, value);
				FieldsSet |= Fields.Limiter;
			}
		}

		public double? AppliedGain
		{
			get
			{
				// For example, Gain 30 with HighSensitivity false and Pad true gives 30 - 15.1 -
				// 20 = -5.1. If only Pad was assigned, Gain reads the default 0.
				if (!DefinesAppliedGain)
					return null;
				
				var ret = Gain;

				if (!HighSensitivity)
					ret += LowSensitivityGainOffset;

				if (Pad)
					ret += PadGainOffset;

				return ret;
			}
		}

		public bool DefinesAppliedGain { get { return FieldIsSet(Fields.MicGain) || FieldIsSet(Fields.LineMode) || FieldIsSet(Fields.Pad); } }

		/// <summary>
		/// When the LineMode bit is set and a line gain arrived, Gain takes that value, which flags
		/// MicGain and LineGain again. LineGain is then cleared, so only MicGain stays marked.
		/// </summary>
		[OnDeserialized]
		private void Deserialized(StreamingContext dummy)
		{
			//Copy Line Gain to Mic Gain if Line Mode is set to Line
			if (GetSwitchState(SwitchParameters.LineMode) && FieldIsSet(Fields.LineGain)) 
			{
				Gain = m_lineGain;
				ClearFlagsInSetFields(Fields.LineGain);
			}
		}

		public bool FieldIsSet(Fields field)
		{
			// HasFlag needs every bit of a combined argument, and Fields.None always returns true.
			return FieldsSet.HasFlag(field);
		}

		private void ClearFlagsInSetFields(Fields fields)
		{
			FieldsSet = (Fields) ((ushort) FieldsSet & ~(ushort) fields);
		}

		private bool GetSwitchState(SwitchParameters parameterId)
		{
			return (m_switchParameters & (ushort) parameterId) != 0;
		}

		private void SetSwitchState(SwitchParameters parameterId, bool value)
		{
			m_switchParameters = value
				? (ushort) (m_switchParameters | (ushort) parameterId)
				: (ushort) (m_switchParameters & ~((ushort) parameterId));
		}

		public object DeepClone()
		{
			// The Name and Gain setters add flags, so FieldsSet is assigned last to overwrite them
			// with the source's exact flags. The clone's line gain comes from the source's mic
			// gain.
			return new AdcSettings
			{
				Name = Name,
				Gain = Gain,
				m_switchParameters = m_switchParameters,
				FieldsSet = FieldsSet
			};
		}
	}
}
