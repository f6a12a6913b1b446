/*
 * Translates between network addresses and MADI source descriptions made of a 1-based channel ID,
 * a driver name and the type "MADI". DetachPackage resolves the address to its original domain,
 * finds the bulk IO driver whose host nests it, and reports the address's position among that
 * host's input domains. ShowSymbol reverses this: it checks the type, finds the driver by name,
 * parses the ID back to a 0-based index and returns that input's address. The matcher classes hold
 * the value each LINQ search compares against.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PatchRouting
{
	internal class VectorTypeDirectoryManager : DockingPaneStreamDirectoryManager
	{
		private const string MadiType = "MADI";

		public VectorTypeDirectoryManager()
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MadiSourceTranslator");

		/// <summary>
		/// A new array is built on every access; ShowSymbol accepts only the types listed here.
		/// </summary>
		public string[] SaveReference => new[]
											   {
											   MadiType
											   };

		private BulkIODeviceDriver FindDriverByName(string name)
		{
			var matcher = new DriverNameMatcher();

			matcher.Name = name;

			// The name comparison is exact and case-sensitive, and the first matching driver wins.
			return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
				  .Where(matcher.Matches)
				  .FirstOrDefault();
		}

		private BulkIODeviceDriver FindDriverForAddress(Address address)
		{
			var matcher = new DriverAddressMatcher();

			// Resolved through the redirector so that a redirected address is matched against the
			// domain it stands for.
			matcher.OriginalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(address);

			return DeviceManager.Instance.AllDeviceDrivers.OfType<BulkIODeviceDriver>()
												 .FirstOrDefault(matcher.Matches);
		}

		/// <summary>
		/// Channel IDs are 1-based, so index 0 gives "1".
		/// </summary>
		private string ToChannelId(int channelIndex)
		{
			return (channelIndex + 1).ToString();
		}

		private bool TryParseChannelIndex(string channelId, out int channelIndex)
		{
			// Example: "0" parses to index -1, which ElementAtOrDefault in ShowSymbol turns into a
			// null domain and a failure there.
			channelIndex = -1;

			int channelNumber;
			if (!int.TryParse(channelId, out channelNumber))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Cannot parse channel index (ID: \"{0}\")", channelId);
				return false;
			}

			channelIndex = channelNumber - 1;
			return true;
		}

		/// <summary>
		/// The error output is never set to a non-null value here; each failure is only logged and
		/// returns null.
		/// </summary>
		public MenuStreamDirectoryManager DetachPackage(Address address, out string error)
		{
			var matcher = new AddressMatcher();

			matcher.Address = address;
			error = null;


			BulkIODeviceDriver driver = FindDriverForAddress(matcher.Address);
			if (driver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0,
					"No Device Driver found (Address: \"{0}\")", matcher.Address);
				return null;
			}

			BulkIODevicesHost devicesHost = driver.Host as BulkIODevicesHost;
			if (devicesHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", matcher.Address,
					driver.Classification.UserFriendlyName);
				return null;
			}

			// The channel is the address's position in the host's input-domain order; -1 means no
			// input has exactly this address.
			int channelNumber = devicesHost
				   .InputDomains.ToList()
				   .FindIndex(matcher.Matches);
			if (channelNumber < 0)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel from \"{0}\" (Address: \"{1}\")", driver.Classification.UserFriendlyName,
					matcher.Address);
				return null;
			}

			return new MenuStreamDirectoryManager(ToChannelId(channelNumber), driver.Name, MadiType);
		}

		/// <summary>
		/// Sets error only when no driver has the given name; every other failure returns null with
		/// error still null.
		/// </summary>
		public Address? ShowSymbol(MenuStreamDirectoryManager source, out string error)
		{
			error = null;

			if (!SaveReference.Contains(source.Type))
			{
				Log.TraceEvent(TraceEventType.Information, 0,
					"Device Type not supported (Type: \"{0}\")", source.Type);
				return null;
			}

			BulkIODeviceDriver driver = FindDriverByName(source.Name);
			if (driver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0,
					"No Device Driver found (Name: \"{0}\")", source.Name);
				error = source.Name + " not found";
				return null;
			}

			BulkIODevicesHost devicesHost = driver.Host as BulkIODevicesHost;
			if (devicesHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", source.Name,
					driver.Classification.UserFriendlyName);
				return null;
			}

			int channel;
			if (!TryParseChannelIndex(source.Id, out channel))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to parse ChannelID \"{0}\"", source.Id);
				return null;
			}

			// An index past the end, or below zero, gives null instead of throwing.
			Domain domain = devicesHost.InputDomains.ElementAtOrDefault(channel);
			if (domain == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve channel {0} from \"{1}\" (Name: \"{2}\")", source.Id,
					driver.Classification.UserFriendlyName, source.Name);
				return null;
			}

			return domain.Address;
		}

		#region Nested Classes
		private sealed class DriverNameMatcher
		{
			public string Name;


			internal bool Matches(BulkIODeviceDriver driver)
			{
				return driver.Name.Equals(Name);
			}
		}

		private sealed class DriverAddressMatcher
		{
			public Domain OriginalDomain;


			internal bool Matches(BulkIODeviceDriver driver)
			{
				// True when the driver's host address nests the original domain's address.
				return driver.NetHost.Address.Nests(OriginalDomain.Address);
			}
		}

		private sealed class AddressMatcher
		{
			public Address Address;


			internal bool Matches(Domain domain)
			{
				return domain.Address.Equals(Address);
			}
		}
		#endregion // Nested Classes
	}
}
