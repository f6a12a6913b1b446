/*
 * Translates in both directions between the address of a MADI device input channel and a channel
 * record holding a one-based ID, the driver name and the device type. ResolveOutline finds the
 * bulk IO driver whose network host nests the address's redirected domain, locates the channel's
 * position among that host's input domains and returns it one-based. BuildMethod checks that the
 * type is MADI, finds the driver by name, parses the ID back to zero-based and returns that input
 * domain's address. Each failure logs and returns null. The small match classes hold values that
 * the LINQ predicates read.
 */
using System;
using System.Linq;
using System.Diagnostics;

using PRIRORA.Utils;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.BulkIO;
using PRIRORA.Severity;

namespace PatchRouting
{
	/// <summary>
	/// Helper to retrieve information about MADI device channel connection.
	/// </summary>
	class WindowSetOutlineAttribute : PluginConverterOutlineAttribute
	{
		private const string DeviceType = "MADI";

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MadiSourceTranslator");

		/// <summary>
		/// The only type BuildMethod accepts; a new array is built on each access.
		/// </summary>
		public string[] OpenCondition => new string[] { DeviceType };

		private BulkIODeviceDriver FindDriverByName(string deviceName)
		{
			NameMatch driverMatch = new NameMatch(); // To access in the predicate
			driverMatch.name = deviceName;

			return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
				.Where(driverMatch.Matches).FirstOrDefault();
		}

		private BulkIODeviceDriver FindDriverForAddress(Address channelAddress)
		{

			HostMatch driverMatch = new HostMatch(); // To access in the predicate

			// Drivers are matched against the domain the redirector returns for the address, not
			// against the address itself.
			driverMatch.domain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(channelAddress);

			// When several drivers match, the first in AllDeviceDrivers order wins.
			return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
				.Where(driverMatch.Matches).FirstOrDefault();
		}

		private string ToChannelId(int channelIndex)
		{
			// Channel IDs are one-based, so index 0 becomes "1".
			return (channelIndex + 1).ToString();
		}

		private bool TryParseChannelIndex(string channelId, out int channelIndex)
		{
			channelIndex = -1;

			if (!int.TryParse(channelId, out int number))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Cannot parse channel index (ID: \"{0}\")", channelId);
				return false;
			}

			// For example, "1" gives 0, while "0" gives -1, which ElementAtOrDefault later turns
			// into a null input domain.
			channelIndex = number - 1;
			return true;
		}

		public PartitionInfoOutlineAttribute ResolveOutline(Address channelAddress, out string contextDescription)
		{
			AddressMatch addressMatch = new AddressMatch(); // To access in the predicate
			addressMatch.address = channelAddress;
			
			contextDescription = null;

			// GetDeviceDriver
			var deviceDriver = FindDriverForAddress(addressMatch.address);
			if (deviceDriver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0,
				"No Device Driver found (Address: \"{0}\")", addressMatch.address);
				return null;
			}

			var devicesHost = deviceDriver.Host as BulkIODevicesHost;
			if (devicesHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")",
					addressMatch.address, deviceDriver.Classification.UserFriendlyName);
				return null;
			}

			// The channel index is the position in InputDomains, so the ID depends on that
			// enumeration order.
			var channelIndex = devicesHost.InputDomains.ToList().FindIndex(addressMatch.Matches);
			if (channelIndex < 0)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel from \"{0}\" (Address: \"{1}\")",
					deviceDriver.Classification.UserFriendlyName, addressMatch.address);
				return null;
			}

			return new PartitionInfoOutlineAttribute(
				(ToChannelId(channelIndex)), deviceDriver.Name, DeviceType);
		}

		public System.Nullable<Address> BuildMethod(PartitionInfoOutlineAttribute channelInfo, out string contextDescription)
		{
			contextDescription = null;

			// Uses exact, case-sensitive string equality, so "madi" is rejected.
			if (!OpenCondition.Contains(channelInfo.Type))
			{
				Log.TraceEvent(TraceEventType.Information, 0,
				"Device Type not supported (Type: \"{0}\")", channelInfo.Type);
				return null;
			}

			// GetDeviceDriver
			var deviceDriver = FindDriverByName(channelInfo.Name);
			if (deviceDriver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0,
				"No Device Driver found (Name: \"{0}\")", channelInfo.Name);
				// The only failure that sets contextDescription, for example a driver name
				// followed by " not found".
				contextDescription = channelInfo.Name + " not found";
				return null;
			}

			var devicesHost = deviceDriver.Host as BulkIODevicesHost;
			if (devicesHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")",
					channelInfo.Name, deviceDriver.Classification.UserFriendlyName);
				return null;
			}

			if (!TryParseChannelIndex(channelInfo.Id, out int channelIndex)) // Convert to zero-based
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to parse ChannelID \"{0}\"", channelInfo.Id);
				return null;
			}
			
			// Returns null both for negative indexes and for indexes past the last input domain.
			var inputDomain = devicesHost.InputDomains.ElementAtOrDefault(channelIndex);
			if (inputDomain == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")",
					channelInfo.Id, deviceDriver.Classification.UserFriendlyName, channelInfo.Name);
				return null;
			}

			return inputDomain.Address;
		}

		private sealed class NameMatch
		{
			public string name;

			internal bool Matches(BulkIODeviceDriver deviceDriver)
			{
				return deviceDriver.Name.Equals(this.name);
			}
		}

		private sealed class HostMatch
		{
			public Domain domain;

			internal bool Matches(BulkIODeviceDriver deviceDriver)
			{
				// A driver matches when its network host's address nests the redirected domain's
				// address.
				return deviceDriver.NetHost.Address.Nests(domain.Address);
			}
		}

		private sealed class AddressMatch
		{
			public Address address;

			internal bool Matches(Domain domain)
			{
				return domain.Address.Equals(this.address);
			}
		}
	}
}
