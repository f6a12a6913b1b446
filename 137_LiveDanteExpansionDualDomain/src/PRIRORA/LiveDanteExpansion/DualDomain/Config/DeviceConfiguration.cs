/*
 * Records one Live Dante Expansion device as its MADI port number, device name and channel
 * settings, and serializes these as a data contract. Outside code can only read them. Equality and
 * hashing use all three values, which lets the provider skip storing a configuration it already
 * holds. Through ISpecifiesDualDomainDevice, the MADI port is reported as the TDM port, and one
 * channel configuration serves as both the input and the output configuration.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Config
{
	[DataContract]
	public sealed class DeviceConfiguration : ISpecifiesDualDomainDevice, IEquatable<DeviceConfiguration>
	{
		/// <summary>
		/// Serialized under the explicit name MadiPortNumber. Being readonly, it is set only by the
		/// constructor or by deserialization.
		/// </summary>
		[DataMember(Name = "MadiPortNumber")]
		private readonly int m_madiPortNumber;

		private string m_deviceName;

		private DualDomainChannelsConfiguration m_channelsConfiguration;

		internal DeviceConfiguration(int madiPortNumber, string deviceName, DualDomainChannelsConfiguration channelsConfiguration)
		{
			m_madiPortNumber = madiPortNumber;
			DeviceName = deviceName;
			ChannelsConfiguration = channelsConfiguration;
		}

		[DataMember] public string DeviceName
		{
			get => m_deviceName;
			private set => m_deviceName = value;
		}

		[DataMember] public DualDomainChannelsConfiguration ChannelsConfiguration
		{
			get => m_channelsConfiguration;
			private set => m_channelsConfiguration = value;
		}

		[OnDeserialized] private void HandleDeserialized(StreamingContext context)
		{
			// An empty name read from serialized data is normalised to null, which ToString then
			// shows as "no device".
			if (DeviceName == string.Empty)
				DeviceName = null;
		}

		public bool Equals(DeviceConfiguration other)
		{
			if (other == null)
				return false;
			if (other == this)
				return true;
			if (string.Equals(DeviceName, other.DeviceName) && m_madiPortNumber==other.m_madiPortNumber)
				return ChannelsConfiguration.Equals(other.ChannelsConfiguration);
			return false;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as DeviceConfiguration);
		}

		public override int GetHashCode()
		{
			// Combines port, name and channels with the multiply-by-397 and XOR pattern. A null
			// name contributes 0.
			return (m_madiPortNumber * 397 ^ (DeviceName==null ? 0 : DeviceName.GetHashCode()))*397 ^ ChannelsConfiguration.GetHashCode();
		}

		public override string ToString()
		{
			return new StringBuilder("LDE config")
				.Append("[").Append(DeviceName ?? "no device").Append("]")
				.Append("[").Append(ChannelsConfiguration).Append("]")
				.ToString();
		}

		int ISpecifiesDualDomainDevice.TdmPortNumber => m_madiPortNumber;

		ISpecifiesDualDomainChannelsConfiguration ISpecifiesDualDomainDevice.DualDomainChannelsInputConfiguration =>
			ChannelsConfiguration;

		ISpecifiesDualDomainChannelsConfiguration ISpecifiesDualDomainDevice.DualDomainChannelsOutputConfiguration =>
			ChannelsConfiguration;
	}
}
