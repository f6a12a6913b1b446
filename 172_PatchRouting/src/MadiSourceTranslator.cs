/*
 * Translates between addresses of bulk IO input domains and MADI channel descriptors that hold a
 * one-based channel index, a driver name and the type "MADI". ChangeCommand finds the driver whose
 * host nests the address's original domain and returns the position of the matching input domain.
 * UncheckAssembly checks the type, finds the driver by name and takes the input domain at the
 * parsed position. Both directions require the driver's host to be a BulkIODevicesHost, and the
 * paired index conversions keep them consistent.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PatchRouting
{
	internal class MadiSourceTranslator : MemorySetSymbolSite
	{
		private const string DeviceType = "MADI";
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MadiSourceTranslator");

		public MadiSourceTranslator()
		{
		}

		/// <summary>
		/// Lists the device types UncheckAssembly accepts; only "MADI" is listed.
		/// </summary>
		public string[] ConnectNode => new[] { DeviceType };

		private BulkIODeviceDriver FindDriverByName(string name)
		{
			// Matches the name exactly and case-sensitively; when several drivers share a name,
			// the first one wins.
			return PRIRORA.BulkIO.DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().Where(drv => drv.Name.Equals(name)).FirstOrDefault();
		}

		private BulkIODeviceDriver FindDriverByAddress(Address address)
		{
			// The address is resolved through the domain redirector first, so a redirected address
			// is matched against the driver that owns the original domain.
			var hostMatcher = new DriverHostMatcher
			{
				domain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(address)
			};
			return PRIRORA.BulkIO.DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>().Where(drv => hostMatcher.Matches(drv)).FirstOrDefault();
		}

		/// <summary>
		/// Channel descriptors are one-based, so input position 0 becomes "1".
		/// </summary>
		private string FormatChannelIndex(int index) => (index + 1).ToString();

		/// <summary>
		/// Inverse of FormatChannelIndex: "1" gives 0. "0" gives -1 and still returns true;
		/// ElementAtOrDefault then returns null for that position, so UncheckAssembly fails at its
		/// domain check.
		/// </summary>
		private bool TryParseChannelIndex(string channelId, out int index)
		{
			index = -1;

			if (!int.TryParse(channelId, out var i))
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Cannot parse channel index (ID: \"{0}\")", channelId);
				return false;
			}
			index = i - 1;
			return true;
		}

		public PluginSiteSymbolSite ChangeCommand(Address address, out string error)
		{
			var addressMatcher = new AddressMatcher
			{
				address = address
			};
			error = null;

			var driver = FindDriverByAddress(addressMatcher.address);
			if (driver == null)
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Information, 0,
					"No Device Driver found (Address: \"{0}\")", addressMatcher.address);
				return null;
			}

			if (!(driver.Host is BulkIODevicesHost io))
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")",
					addressMatcher.address, driver.Classification.UserFriendlyName);
				return null;
			}
			// The position in InputDomains order becomes the channel index, so it must match the
			// order ElementAtOrDefault walks in UncheckAssembly.
			int num = io.InputDomains.ToList().FindIndex(addressMatcher.Matches);
			if (num < 0)
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel from \"{0}\" (Address: \"{1}\")",
					driver.Classification.UserFriendlyName, addressMatcher.address);
				return null;
			}

			return new PluginSiteSymbolSite(FormatChannelIndex(num), driver.Name, DeviceType);
		}

		public Address? UncheckAssembly(PluginSiteSymbolSite channel, out string error)
		{
			error = null;
			// A descriptor of another type returns null with error left null; error text is set
			// only when the named driver is missing.
			if (!ConnectNode.Contains(channel.Type))
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Information, 0,
					"Device Type not supported (Type: \"{0}\")",
					channel.Type);
				return null;
			}
			var driver = FindDriverByName(channel.Name);
			if (driver == null)
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Information, 0,
					"No Device Driver found (Name: \"{0}\")",
					channel.Name);
				error = channel.Name + " not found";
				return null;
			}

			if (!(driver.Host is BulkIODevicesHost io))
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")",
					channel.Name, driver.Classification.UserFriendlyName);
				return null;
			}
			if (!TryParseChannelIndex(channel.Id, out var pos1))
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to parse ChannelID \"{0}\"",
					channel.Id);
				return null;
			}

			var domain = io.InputDomains.ElementAtOrDefault(pos1);
			if (domain == null)
			{
				MadiSourceTranslator.Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")",
					channel.Id, driver.Classification.UserFriendlyName, channel.Name);
				return null;
			}

			return domain.Address;
		}

        private sealed class DriverHostMatcher
        {
            public Domain domain;

            internal bool Matches(BulkIODeviceDriver driver) => ((Domain)driver.NetHost).Address.Nests
	            (this.domain.Address);
        }

        private sealed class AddressMatcher
        {
            public Address address;

            internal bool Matches(Domain domain) => domain.Address.Equals(this.address);
        }
    }
}
