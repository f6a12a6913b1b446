/*
 * Holds the data version, regularity name and rack type name saved with an FX slot preset, and
 * prints them with Show.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.AudioServer.Presets
{
	[DataContract]
	class FxSlotPresetMetadata : PresetTypeMetadata
	{
		public const int MajorVersion = 1;
		public const int MinorVersion = 1;

		/// <summary>
		/// The version ints are serialized through their fields, but the two strings are serialized
		/// through their properties, so the contract names here mix the m_ field names and the
		/// property names.
		/// </summary>
		[DataMember]
		private int m_presetDataMajorVersion;
		[DataMember]
		private int m_presetDataMinorVersion;
		private string m_pathRegularityStr;
		private string m_effectsRackTypeStr;

		public FxSlotPresetMetadata() {}

		public int DataMajorVersion
		{
			get
			{
				return m_presetDataMajorVersion;
			}
			set
			{
				m_presetDataMajorVersion = value;
			}
		}

		public int DataMinorVersion
		{
			get
			{
				return m_presetDataMinorVersion;
			}
			set
			{
				m_presetDataMinorVersion = value;
			}
		}

		/// <summary>
		/// NetworkCollection fills this from the enum's ToString(), so it holds a name rather than
		/// a number.
		/// </summary>
		[DataMember]
		public string PathRegularityStr
		{
			get
			{
				return m_pathRegularityStr;
			}
			set
			{
				m_pathRegularityStr = value;
			}
		}

		[DataMember]
		public string EffectsRackTypeStr
		{
			get
			{
				return m_effectsRackTypeStr;
			}
			set
			{
				m_effectsRackTypeStr = value;
			}
		}

        public override void Show(string preamble)
        {
            Console.WriteLine("{0}Data Major Version: {1}", preamble, DataMajorVersion);
            Console.WriteLine("{0}Data Minor Version: {1}", preamble, DataMinorVersion);
            Console.WriteLine("{0}Path Regularity String: {1}", preamble, PathRegularityStr);
            Console.WriteLine("{0}Effects Rack Type String: {1}", preamble, EffectsRackTypeStr);
        }
    }
}
