/*
 * Holds the data version and the slot and rack preset counts saved with an FX rack preset, and
 * prints them with Show.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.AudioServer.Presets;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// The serialized members are the private fields, so the contract names follow the field names,
	/// and renaming a field stops presets already saved from reading back into it.
	/// </summary>
	[DataContract]
	class FxRackPresetMetadata : PresetTypeMetadata
	{
		public const int MajorVersion_1_Minor1	= 1;
		public const int MajorVersion			= 2;
			
		[DataMember]
		private int m_presetDataMajorVersion;
		[DataMember]
		private int m_presetDataMinorVersion;
		[DataMember]
		private int m_numFxSlotPresets;
		[DataMember]
		private int m_numFxRackPresets;

		public FxRackPresetMetadata() {}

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

		public int NumFxSlotPresets
		{
			get
			{
				return m_numFxSlotPresets;
			}
			set
			{
				m_numFxSlotPresets = value;
			}
		}

		public int NumFxRackPresets
		{
			get
			{
				return m_numFxRackPresets;
			}
			set
			{
				m_numFxRackPresets = value;
			}
		}

        public override void Show(string preamble)
        {
            // Each value goes on its own line after preamble; for example, a preamble of two
            // spaces prints "  Num FX Rack Presets: 0".
            Console.WriteLine("{0}Data Major Version: {1}", preamble, DataMajorVersion);
            Console.WriteLine("{0}Data Minor Version: {1}", preamble, DataMinorVersion);
            Console.WriteLine("{0}Num FX Slot Presets: {1}", preamble, NumFxSlotPresets);
            Console.WriteLine("{0}Num FX Rack Presets: {1}", preamble, NumFxRackPresets);
        }

    }
}
