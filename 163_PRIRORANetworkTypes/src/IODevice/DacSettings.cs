/*
 * DAC settings holding a name and a gain. Each property setter records in FieldsSet which fields
 * were assigned, so a receiver can tell set values apart from defaults.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UtilsLib;
using System;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract, ProtoContract]
	public class DacSettings : IHasName, IDeepCloneable
	{
		public const double MinGain = -20;
		public const double MaxGain = 26.05;

		[ProtoMember(1), DataMember]
		private string m_name;

		[ProtoMember(2), DataMember]
		private double m_gain;

		public DacSettings()
		{
		}

		[ProtoMember(3), DataMember]
		public Fields FieldsSet { get; private set; }

		public string Name
		{
			get { return m_name; }
			set
			{
				m_name = value;
				FieldsSet |= Fields.Name;
			}
		}

		public double Gain
		{
			get { return m_gain; }
			set
			{
				m_gain = value;
				FieldsSet |= Fields.Gain;
			}
		}

		public bool FieldIsSet(Fields field)
		{
			return FieldsSet.HasFlag(field);
		}

		public void ClearSetFieldFlags()
		{
			FieldsSet = Fields.None;
		}

		public object DeepClone()
		{
			// The initializer's Name and Gain setters add their flags, and FieldsSet is assigned
			// last to restore the source's flags exactly. For example, a source with FieldsSet
			// None clones to None, not Name | Gain.
			return new DacSettings
			{
				Name = Name,
				Gain = Gain,
				FieldsSet = FieldsSet
			};
		}

		[Flags]
		public enum Fields : byte
		{
			None,

			Name = 1 << 0,
			Gain = 1 << 1,
		}
	}
}
