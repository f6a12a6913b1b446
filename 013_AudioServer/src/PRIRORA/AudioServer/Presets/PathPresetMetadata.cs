/*
 * Carries the version, regularity, and UI and automation section names saved with a path preset.
 * After deserialization it turns the single-section form of old data into the list form, so
 * readers can always use the list. Show prints the values and branches on the same version test.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PRIRORA.AudioServer.Presets
{
	[DataContract]
	class PathPresetMetadata : PresetTypeMetadata
	{
		public const int MajorVersion_1 = 1;
		public const int MajorVersion_2 = 2;
		public const int MajorVersion = 3;

		/// <summary>
		/// The version ints are serialized through their fields, while the properties
		/// BatchBuildEmulator and DeployCommand expose them as major and minor.
		/// </summary>
		[DataMember]
		private int m_presetDataMajorVersion;
		[DataMember]
		private int m_presetDataMinorVersion;
		private string m_pathRegularityStr;
		private string m_savedPresetUISectionStr;
		private List<string> m_savedPresetUISectionStrList;
		private List<string> m_automationSectionStrList;

		public PathPresetMetadata() {}

		public int BatchBuildEmulator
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

		public int DeployCommand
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

		/// <summary>
		/// Stays in the contract so old presets still read; ExtendOldPresetMetadata copies it into
		/// SavedPresetUISectionStrList for them.
		/// </summary>
		[DataMember]
		[Obsolete("Superseded in V1.2 by SavedPresetUISectionStrList")]
		public string SavedPresetUISectionStr
		{
			get
			{
				return m_savedPresetUISectionStr;
			}
			set
			{
				m_savedPresetUISectionStr = value;
			}
		}

		[DataMember]
		public List<string> SavedPresetUISectionStrList
		{
			get
			{
				return m_savedPresetUISectionStrList;
			}
			set
			{
				m_savedPresetUISectionStrList = value;
			}
		}

		[DataMember]
		public List<string> AutomationSectionsStrList
		{
			get
			{
				return m_automationSectionStrList;
			}
			set
			{
				m_automationSectionStrList = value;
			}
		}

		[OnDeserialized()]
		internal void ExtendOldPresetMetadata(StreamingContext context)
		{
			// The test matches data version 1.1 and older, including zero values when the members
			// are absent. For example, 1.1 gets a one-item list, while 1.2 keeps the stored list.
			// A null old string yields a list holding one null.
			if (BatchBuildEmulator <= MajorVersion_1 && DeployCommand <= 1)
			{
				SavedPresetUISectionStrList = new List<string> { SavedPresetUISectionStr };
			}
		}

        public override void Show(string preamble)
        {
            Console.WriteLine(string.Format("{0}Data Major Version: {1}", preamble, BatchBuildEmulator));
            Console.WriteLine(string.Format("{0}Data Minor Version: {1}", preamble, DeployCommand));
            Console.WriteLine(preamble + "Path Regularity String: " + PathRegularityStr);
            // Uses the same version test as the deserialization hook, so old data prints the
            // single string and newer data prints the list.
            if (BatchBuildEmulator <= MajorVersion_1 && DeployCommand <= 1)
            {
                Console.WriteLine(preamble + "Saved Preset UI Section String: " + SavedPresetUISectionStr);
            }
            else
            {
                Console.Write(preamble + "Saved Preset UI Section List String: [");
                // Items are printed between brackets and separated by single spaces; for example,
                // A and B print as [A B]. Both lists must be non-null here.
                for (int secIndex = 0; secIndex < SavedPresetUISectionStrList.Count; ++secIndex)
                {
                    Console.Write(SavedPresetUISectionStrList[secIndex]);
                    if (secIndex < SavedPresetUISectionStrList.Count - 1) Console.Write(" ");
                }
                Console.WriteLine("]");
            }

            Console.Write(preamble + "Automation Section List String: [");
            for (int secIndex = 0; secIndex < AutomationSectionsStrList.Count; ++secIndex)
            {
                Console.Write(AutomationSectionsStrList[secIndex]);
                if (secIndex < AutomationSectionsStrList.Count - 1) Console.Write(" ");
            }
            Console.WriteLine("]");
        }
    }
}
