/*
 * Event payload carrying an array of DeviceSettings for both serializers. ToString lists one
 * settings line per device.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using System.Text;


namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract]
	[ProtoContract]
	[KnownType(typeof(DeviceSettings))]
	public class DevicesSettingsValueEventArgs : ValueEventArgs
	{
		[DataMember, ProtoMember(1)]
		private readonly DeviceSettings[] m_devicesSettings;

		/// <summary>
		/// Because of params, calling with no arguments yields an empty array. A passed array is
		/// kept as given, while the getter hands out a shallow clone.
		/// </summary>
		public DevicesSettingsValueEventArgs(params DeviceSettings[] allSettings)
		{
			m_devicesSettings = allSettings;
		}

		public DevicesSettingsValueEventArgs()
		{
			m_devicesSettings = Array.Empty<DeviceSettings>();
		}


		public DeviceSettings[] DevicesSettings
		{
			get { return (DeviceSettings[])m_devicesSettings.Clone(); }
		}

		public override string ToString()
		{
			if (m_devicesSettings.Length == 0)
				return "No device settings";

			var sb = new StringBuilder();

			foreach (var deviceSettings in m_devicesSettings)
				sb.AppendLine(deviceSettings.ToString());

			return sb.ToString();
		}
	}
}
