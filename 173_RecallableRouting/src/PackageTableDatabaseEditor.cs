/*
 * Translates between the Address of a Dante device input and a record of channel Id, lookup name
 * and type "Dante". DisconnectStub finds the device by the address's host and adds " (Comp)" to
 * the name of compensated stage box types. It writes the channel number, prefixed by the SubHost
 * description when that differs from the device's first SubHost with inputs. TestEmulator strips
 * the suffix, finds a device by name whose compensation matches, parses the Id against the same
 * default SubHost and returns the matching input's address. Each failure is logged and yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
	internal class PackageTableDatabaseEditor : XmlFileSettingsDatabaseEditor
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteSourceTranslator");


		private const string DanteType = "Dante";

		/// <summary>
		/// This suffix is appended in DisconnectStub and stripped in TestEmulator, so same-named
		/// compensated and plain devices get different record names.
		/// </summary>
		private const string CompensatedSuffix = " (Comp)";

		/// <summary>
		/// The order matters because FindInputSubHost returns the first entry with inputs, so Tx
		/// wins over Rx.
		/// </summary>
		private readonly SubHostId[] inputSubHosts = {
			SubHostId.Tx,
			SubHostId.Rx,
		};

		/// <summary>
		/// These are compared against DanteDeviceClassification.Name, not UserFriendlyName.
		/// </summary>
		private readonly string[] compensatedDeviceTypes =
		{
			"8 I/O Dante Stage Box (Compensated)",
			"16 In Dante Stage Box (Compensated)",
		};


		/// <summary>
		/// Each access builds a new array, and only records of this type are accepted by
		/// TestEmulator.
		/// </summary>
		public string[] SortStream => new[]
		{
			DanteType
		};

		public PackageTableDatabaseEditor()
		{}

		private IEnumerable<DanteDeviceDriver> FindDevicesByName(string name)
		{
			return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
		}

		/// <returns>the SubHost of the Dante Device which has Inputs.</returns>
		private SubHostId? FindInputSubHost(DanteDeviceDriver device)
		{
			PriroraAssert.Assert(device != null);

			foreach (SubHostId subhost in inputSubHosts)
			{
				// A missing IO collection or null Inputs counts as having no inputs.
				if (device.GetDeviceIOCollection(subhost)?.Inputs?.Any() == true)
				{
					return subhost;
				}
			}

			Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")", device.DanteDeviceClassification.UserFriendlyName, device.Name);
			return null;
		}

		/// <returns>all Dante Devices that have a NetDomain with a matching hostname set.</returns>
		private IEnumerable<DanteDeviceDriver> FindDevicesByHost(ushort host)
		{
			// Every device whose net host domain has a matching Host is returned, and callers take
			// only the first.
			return DeviceDriverLookup.Instance.AllDevices.Where(a => ((Domain)a.NetHost).Address.Host == host);
		}

		/// <returns>a valid Dante ID.</returns>
		private string BuildChannelId(int channelNumber, SubHostId channelSubHost, SubHostId defaultSubHost)
		{
			// The SubHost is written only when it differs from the default. For example, a default
			// of Tx with channel 3 on Rx gives Rx's description, a space and "3", while channel 3
			// on Tx gives just "3".
			string subHostText = defaultSubHost == channelSubHost ? string.Empty : channelSubHost.ToDescription();

			StringBuilder stb = new StringBuilder();
			if (!string.IsNullOrEmpty(subHostText))
			{
				stb.Append(subHostText);
				stb.Append(' ');
			}

			stb.Append(channelNumber);

			return stb.ToString();
		}

		/// <returns>whether the processing was successful.</returns>
		private bool TryParseChannelId(string channelId, SubHostId defaultSubHost, out int channelNumber, out SubHostId subHost)
		{
			subHost = defaultSubHost;
			// "X 3" splits into a SubHost text "X" and a number "3", while "3" alone has no
			// SubHost text. With more than two parts, only the first and last are used.
			string[] channelSplits = channelId.Split(' ');

			string subHostText = channelSplits.Length == 1 ? null : channelSplits.First();
			string channelNumberText = channelSplits.Last();

			if (!int.TryParse(channelNumberText, out channelNumber))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", channelNumberText, channelId);

				return false;
			}
			
			// With no SubHost text, subHost keeps the default passed in by the caller.
			if (!string.IsNullOrEmpty(subHostText) && !EnumExtensions.TryGetEnumValue<SubHostId>(subHostText, out subHost))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", subHostText, channelId);

				return false;
			}

			return true;
		}

		public RegistryAttributeDatabaseEditor DisconnectStub(Address address)
		{
			ushort host = address.Host;
			DanteDeviceDriver device = FindDevicesByHost(host).FirstOrDefault();
			if (device == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);

				return null;
			}

			// Name is supposed to be unique throughout all network, but just in case, also check Dante Devices types.
			bool isCompensated = compensatedDeviceTypes.Contains(device.DanteDeviceClassification.Name);
			// The suffix makes the name unique across compensated and plain devices that share a
			// name.
			string lookupName = device.Name + (isCompensated ? CompensatedSuffix : string.Empty);
			
			// get the first subhost that contains Inputs
			SubHostId? subhost = FindInputSubHost(device);
			if (!subhost.HasValue)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, device.DanteDeviceClassification.UserFriendlyName);

				return null;
			}

			// The channel list comes from the address's own SubHost, while subhost.Value serves
			// only as the default that decides whether the Id carries a SubHost prefix.
			SubHostId subHostId = (SubHostId)address.SubHost;

			List<DeviceIO> channels = device.GetDeviceIOCollection(subHostId).Inputs.ToList();
			// FindIndex returns -1 when no input has this address, which yields null below.
			int index = channels.FindIndex(a => a.ParameterisedNetDomain.Address.Equals(address));
			var channelIO = index >= 0 ? channels.ElementAtOrDefault(index) : null;
			if (channelIO == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHostId, index, device.DanteDeviceClassification.UserFriendlyName, address);

				return null;
			}

			// The Id uses the device's channel Number, not the list index found above.
			RegistryAttributeDatabaseEditor foo = new RegistryAttributeDatabaseEditor(BuildChannelId(channelIO.Number, subHostId, subhost.Value), lookupName, DanteType);

			return foo;
		}

		/// <returns>the DeviceDriver address that has an IO associated with the DanteDevice name and channel ID, or null if no such device driver was found.</returns>
		public Address? TestEmulator(RegistryAttributeDatabaseEditor record)
		{
			if (!SortStream.Contains(record.Type))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", record.Type);

				return null;
			}

			// because the CustomName allows the Compensated device to be considered non compensated and vice versa, it must be stripped of its extension.
			bool isCompensated = record.Name.EndsWith(CompensatedSuffix);
			// The suffix is removed from its last occurrence, so "Box 1 (Comp)" becomes "Box 1".
			string compensatedName = isCompensated ? record.Name.Remove(record.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : record.Name;

			// name must be unique within all dante devices, but in case this doesn't work, match compensation too
			DanteDeviceDriver device = FindDevicesByName(compensatedName).FirstOrDefault(a => isCompensated == compensatedDeviceTypes.Contains(a.DanteDeviceClassification.Name));
			if (device == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", record.Name);

				return null;
			}

			// get the first subhost that contains Inputs
			SubHostId? subhost = FindInputSubHost(device);
			if (!subhost.HasValue)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", record.Name, device.DanteDeviceClassification.UserFriendlyName);

				return null;
			}

			// The device's first SubHost with inputs is the default when the Id has no SubHost
			// prefix.
			if (!TryParseChannelId(record.Id, subhost.Value, out int channelNumber, out SubHostId subHost))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", record.Id);
				return null;
			}

			// The parsed SubHost can differ from the default, so inputs are taken from the SubHost
			// named in the Id.
			var channels = device.GetDeviceIOCollection(subHost).Inputs.ToList();
			// The input is matched by its Number, mirroring the Id written by DisconnectStub.
			DeviceIO channelIO = channels.FirstOrDefault(a => a.Number == channelNumber);
			if (channelIO == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", subHost, channelNumber, device.DanteDeviceClassification.UserFriendlyName, record.Name);

				return null;
			}

			return channelIO.ParameterisedNetDomain.Address;
		}
	}
}
