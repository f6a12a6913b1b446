/*
 * Holds the IO configuration of a project as a data contract. It has arrays for internal IO
 * settings and for the local MADI, effects loop and blacklight card configurations, plus the Dante
 * expansion device configuration and the offline Dante device settings. Each property is a plain
 * get/set pair over a private field, with no checks.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;

namespace PRIRORA.AudioServer.IO
{
	public sealed class Configuration
	{
		/// <summary>
		/// Under DataContract, only the members marked DataMember are serialized.
		/// </summary>
		[DataContract]
		public class Memento : ProjectMemento
		{
			/// <summary>
			/// Every field stays null until it is assigned, so readers must allow for null arrays
			/// and null objects.
			/// </summary>
			private InternalIOSettings[] internalIOSettings;
			private CardConfiguration[] localMadiCardConfigurations;
			private CardConfiguration[] effectsLoopCardConfigurations;
			private CardConfiguration[] blacklightCardConfigurations;

			private DeviceConfiguration danteExpansionConfiguration;
			private OfflineDeviceSettingsCollection offlineDanteDevicesSettings;


			[DataMember]
			public InternalIOSettings[] InternalIOSettings
			{
				get { return internalIOSettings; }
				set { internalIOSettings = value; }
			}

			[DataMember]
			public CardConfiguration[] LocalMadiCardConfigurations
			{
				get { return localMadiCardConfigurations; }
				set { localMadiCardConfigurations = value; }
			}

			[DataMember]
			public CardConfiguration[] EffectsLoopCardConfigurations
			{
				get { return effectsLoopCardConfigurations; }
				set { effectsLoopCardConfigurations = value; }
			}

			[DataMember] 
			public CardConfiguration[] BlacklightCardConfigurations 
			{ 
				get { return blacklightCardConfigurations; }
				set { blacklightCardConfigurations = value; }
			}

			/// <summary>
			/// The property is internal but is still serialized, because DataContract serialization
			/// includes non-public members marked DataMember.
			/// </summary>
			[DataMember]
			internal DeviceConfiguration DanteExpansionConfiguration
			{
				get 
				{
					return danteExpansionConfiguration;
				}
				set
				{
					danteExpansionConfiguration=value;
				}
			}

			[DataMember]
			internal OfflineDeviceSettingsCollection OfflineDanteDevicesSettings
			{
				get
				{
					return offlineDanteDevicesSettings;
				}
				set
				{
					offlineDanteDevicesSettings = value;
				}
			}

			#region Framework

			public Memento()
			{
			}

			#endregion

		}
	}
}
