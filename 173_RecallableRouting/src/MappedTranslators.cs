/*
 * Translates between live routes and patch records in both directions, where each record holds a
 * destination descriptor and an optional source descriptor. ToolboxSettingsConditionSet pairs each
 * domain with its first router route and passes the pairs to
 * AssistantConverterConditionSet.DeployCommand, which turns addresses into descriptors.
 * AttachDialog does the reverse and builds route specifications from patches. Every source is
 * offered to all three source translators, one per device type, and is kept only when exactly one
 * translator answers. The Dante translator encodes a source as a device name plus a channel id and
 * resolves that pair back to the channel's address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
	/// <summary>
	/// Looks up a RouteDataReaderWriter by file format version; the static constructor registers a
	/// single instance, for PatchFileFormat.CurrentVersion only.
	/// </summary>
	internal static class MemoryEventArgsConditionSet
	{
		private static readonly Dictionary<Version, RouteDataReaderWriter> converters;
		static MemoryEventArgsConditionSet()
		{
			converters = new Dictionary<Version, RouteDataReaderWriter>();
			converters.Add(PatchFileFormat.CurrentVersion, new RouteDataReaderWriter());
		}

		/// <summary>
		/// Returns the converter registered for exactly this version, or null for any other
		/// version, so callers must handle null.
		/// </summary>
		internal static RouteDataReaderWriter PublishAssistant(Version version)
		{
			RouteDataReaderWriter converter;
			if (MemoryEventArgsConditionSet.converters.TryGetValue(version, out converter))
			{
				return converter;
			}
			return null;
		}
	}

	/// <summary>
	/// Destination descriptor that adds Index to the base id and name; the inherited ToString
	/// leaves Index out and prints only "id,name".
	/// </summary>
	internal class BookmarkSerializerConditionSet : BookmarkManagerConditionSet
	{
		private readonly string index;
		public BookmarkSerializerConditionSet(string id, string index, string name) : base(id, name)
		{
			this.index = index;
		}

		public string Index
		{
			get { return index; }
		}
	}

	/// <summary>
	/// Source descriptor whose Type picks the source translator that can resolve it, such as
	/// "Local" or "Dante".
	/// </summary>
	internal class DockingPaneAttributeConditionSet : BookmarkManagerConditionSet
	{
		private readonly string type;
		public DockingPaneAttributeConditionSet(string id, string name, string type) : base(id, name)
		{
			this.type = type;
		}

		public string Type
		{
			get { return type; }
		}

		/// <summary>
		/// Produces "id,name,type", e.g. "5,Box,Dante"; a null part is appended as nothing.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(base.ToString());
			builder.Append(",");
			builder.Append(Type);
			return builder.ToString();
		}
	}

	internal abstract class BookmarkManagerConditionSet
	{
		private readonly string id;
		private readonly string name;
		protected BookmarkManagerConditionSet(string id, string name)
		{
			this.id = id;
			this.name = name;
		}

		public string Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(Id);
			builder.Append(",");
			builder.Append(Name);
			return builder.ToString();
		}
	}

	/// <summary>
	/// One patch entry with a required destination, which the constructor asserts. A null source
	/// means the route had no source or the destination had no route.
	/// </summary>
	internal class SelectionEventArgsConditionSet
	{
		private readonly DockingPaneAttributeConditionSet source;
		private readonly BookmarkSerializerConditionSet destination;
		public SelectionEventArgsConditionSet(BookmarkSerializerConditionSet destination, DockingPaneAttributeConditionSet source)
		{
			PriroraAssert.Assert(destination != null);
			this.destination = destination;
			this.source = source;
		}

		public DockingPaneAttributeConditionSet Source
		{
			get { return source; }
		}

		public BookmarkSerializerConditionSet Destination
		{
			get { return destination; }
		}

		/// <summary>
		/// Used in log messages; a null source prints as empty, e.g. "{Destination: 2,Out; Source:
		/// }".
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{Destination: ");
			builder.Append(Destination);
			builder.Append("; Source: ");
			builder.Append(Source);
			builder.Append("}");
			return builder.ToString();
		}

	}

	internal class AssistantConverterConditionSet
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("Translator");
		private readonly MenuLoaderConditionSet destinationTranslator = new ViewLayoutConditionSet();
		/// <summary>
		/// Each lookup queries all three translators and rejects more than one answer, so their
		/// order never decides which one wins.
		/// </summary>
		private readonly AssemblyContextConditionSet[] sourceTranslators = new AssemblyContextConditionSet[] {new XmlFileSerializerConditionSet(), new GroupEditorConditionSet(), new GroupDictionaryConditionSet()};
		/// <summary>
		/// Turns patches into route specifications. Each patch needs a resolvable destination and
		/// either the "none" source id or a source that exactly one translator resolves. Patches
		/// failing any check are skipped, so the result may be shorter than the input.
		/// </summary>
		public List<PageTreeConditionSet> AttachDialog(IEnumerable<SelectionEventArgsConditionSet> patches)
		{
			MenuItemConverterConditionSet routes = new MenuItemConverterConditionSet();
			foreach (SelectionEventArgsConditionSet patch in patches)
			{
				Address? destination = destinationTranslator.DeployCommand(patch.Destination);
				// A fully masked destination address is treated the same as no destination.
				if (!destination.HasValue || destination.Value.IsFullyMasked)
				{
					Log.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", patch.Destination);
					continue;
				}

				// The id "none" matches in any letter case and routes Address.FullyMasked to the
				// destination instead of a real source.
				if ("none".Equals(patch.Source?.Id.ToLower()))
				{
					routes.PublishAssistant(Address.FullyMasked, destination.Value);
					continue;
				}

				// A null source, or one with a blank name or id, drops the patch without logging.
				if (string.IsNullOrEmpty(patch.Source?.Name) || string.IsNullOrEmpty(patch.Source.Id))
				{
					continue;
				}

				// Every translator is asked instead of stopping at the first hit, so ambiguous
				// sources can be detected below.
				List<Address?> sources = sourceTranslators.Select(translator => translator.ResolveSymbol(patch.Source)).Where(address => address.HasValue).ToList();
				Address? source = sources.FirstOrDefault();
				if (!source.HasValue)
				{
					Log.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", patch.Source);
					continue;
				}

				// Two or more matching translators count as an error, and the patch is skipped
				// rather than guessing.
				if (sources.Count != 1)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", patch.Source);
					continue;
				}

				routes.PublishAssistant(source.Value, destination.Value);
			}

			return routes.RouteSpecifications;
		}

		/// <summary>
		/// Turns domain-to-route pairs into patches for export. The domain's address gives the
		/// destination, and the route's source address, if any, gives the source through the same
		/// exactly-one-translator rule.
		/// </summary>
		public IEnumerable<SelectionEventArgsConditionSet> DeployCommand(IEnumerable<KeyValuePair<Domain, Route>> routes)
		{
			List<SelectionEventArgsConditionSet> patches = new List<SelectionEventArgsConditionSet>();
			foreach (KeyValuePair<Domain, Route> route in routes)
			{
				if (route.Key == null)
				{
					Log.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");
					continue;
				}

				BookmarkSerializerConditionSet destination = destinationTranslator.AttachDialog(route.Key.Address);
				if (destination == null)
				{
					Log.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", route.Key.Address);
					continue;
				}

				// A null route, or a route without a source, still yields a patch, with a null
				// source.
				DockingPaneAttributeConditionSet source = null;
				if (route.Value?.Source != null)
				{
					List<DockingPaneAttributeConditionSet> sources = sourceTranslators.Select(translator => translator.GenerateProject(route.Value.Source.Address)).WhereNotNull().ToList();
					if (sources.Count < 1)
					{
						Log.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", route.Value.Source.Address);
						// The continue drops the whole patch, destination included, when its
						// source can't be translated.
						continue;
					}

					if (sources.Count > 1)
					{
						Log.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Value.Source.Address);
						continue;
					}

					source = sources.First();
				}

				patches.Add(new SelectionEventArgsConditionSet(destination, source));
			}

			return patches;
		}
	}

	internal class ToolboxSettingsConditionSet
	{
		private readonly AssistantConverterConditionSet translator;
		public const string wrapperAvailable = "Patching.csv";
		public ToolboxSettingsConditionSet(AssistantConverterConditionSet translator)
		{
			this.translator = translator;
		}

		public IEnumerable<SelectionEventArgsConditionSet> DeleteStore()
		{
			// ToDictionary throws if the domain list holds the same domain twice; a domain with no
			// route maps to a null value.
			Dictionary<Domain, Route> routes = TeltanexTypeConditionSet.DeployCommand().ToDictionary(domain => domain, FindRoute);
			return translator.DeployCommand(routes);
		}

		/// <summary>
		/// Takes only the first route to or from the domain and returns null when there are none.
		/// </summary>
		private Route FindRoute(Domain domain)
		{
			return Router.Instance.Routes.GetRoutesToOrFrom(domain.Address).FirstOrDefault();
		}
	}

	/// <summary>
	/// Source translator for local channels; the descriptors it creates carry only the type, with
	/// an empty id and name.
	/// </summary>
	internal class XmlFileSerializerConditionSet : AssemblyContextConditionSet
	{
		private const string SupportedType = "Local";
		private readonly SubHostID[] crosspointSubHosts = new[] {SubHostID.Crosspoint1, SubHostID.Crosspoint2};
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelSourceTranslator");
		public string[] InsertBuilder
		{
			get { return new[] {SupportedType}; }
		}

		/// <summary>
		/// Only addresses on the local host qualify. Crosspoint sub-hosts qualify only when the
		/// redirector reports the address as its own original domain. Every other address gets
		/// null.
		/// </summary>
		public DockingPaneAttributeConditionSet GenerateProject(Address address)
		{
			if (address.HostID.Equals(NetManager.Instance.LocalId))
			{
				if (!crosspointSubHosts.Contains((SubHostID) address.SubHost) || NetManager.Instance.Domains.Redirector.GetOriginalDomain(address).Address.Equals(address))
				{
					return new DockingPaneAttributeConditionSet(string.Empty, string.Empty, SupportedType);
				}
			}

			return null;
		}

		public Address? ResolveSymbol(DockingPaneAttributeConditionSet source)
		{
			// Rejects descriptors whose type isn't "Local", logging the type it was given.
			if (!InsertBuilder.Contains(source.Type))
			{
				Log.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
				return null;
			}

			return null;
		}
	}

	/// <summary>
	/// Source translator for Dante stage box inputs. A device is named by its driver name, with "
	/// (Comp)" added for the compensated classifications, and a channel by its number, prefixed by
	/// the sub-host when that isn't the default.
	/// </summary>
	internal class GroupEditorConditionSet : AssemblyContextConditionSet
	{
		private const string SupportedType = "Dante";
		private const string CompensatedSuffix = " (Comp)";
		private readonly SubHostId[] supportedSubHosts = new[] {SubHostId.DanteStageBoxCable1, SubHostId.DanteStageBoxCable2};
		private readonly string[] compensatedClassifications = new[] {"8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)"};
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteSourceTranslator");
		public string[] InsertBuilder
		{
			get { return new[] {SupportedType}; }
		}

		private IEnumerable<DanteDeviceDriver> GetDriversByName(string name)
		{
			return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
		}

		/// <summary>
		/// The default sub-host is the first entry of supportedSubHosts, in array order, that has
		/// at least one input. Null is returned when none has inputs.
		/// </summary>
		private SubHostId? FindSupportedSubHost(DanteDeviceDriver driver)
		{
			PriroraAssert.Assert(driver != null);
			foreach (SubHostId subHost in supportedSubHosts)
			{
				// A missing collection or input list is counted as having no inputs.
				bool? hasInputs = driver.GetDeviceIOCollection(subHost)?.Inputs?.Any();
				if (hasInputs.HasValue && hasInputs.Value)
				{
					return subHost;
				}
			}

			Log.TraceEvent(TraceEventType.Error, 0, "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")", driver.DanteDeviceClassification.UserFriendlyName, driver.Name);
			return null;
		}

		private IEnumerable<DanteDeviceDriver> GetDriversByHost(ushort host)
		{
			return DeviceDriverLookup.Instance.AllDevices.Where(driver => driver.NetHost.Address.Host == host);
		}

		/// <summary>
		/// A channel on the default sub-host gives just the number, e.g. "7". On the other sub-host
		/// it gives its ToDescription text, a space and the number.
		/// </summary>
		private string BuildChannelId(int channelNumber, SubHostId subHost, SubHostId defaultSubHost)
		{
			string prefix = defaultSubHost == subHost ? string.Empty : subHost.ToDescription();
			StringBuilder builder = new StringBuilder();
			if (!string.IsNullOrEmpty(prefix))
			{
				builder.Append(prefix);
				builder.Append(' ');
			}

			builder.Append(channelNumber);
			return builder.ToString();
		}

		/// <summary>
		/// Reverses BuildChannelId by splitting on spaces: "7" gives channel 7 on the default
		/// sub-host, and "X 7" parses "X" as the sub-host enum value. Returns false if either part
		/// fails to parse.
		/// </summary>
		private bool TryParseChannelId(string channelId, SubHostId defaultSubHost, out int channelNumber, out SubHostId subHost)
		{
			subHost = defaultSubHost;
			string[] parts = channelId.Split(' ');
			// Only the first and last parts are read, and any middle parts are ignored.
			string subHostText = parts.Length == 1 ? null : parts.First();
			string numberText = parts.Last();
			if (!int.TryParse(numberText, out channelNumber))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", numberText, channelId);
				return false;
			}

			if (!string.IsNullOrEmpty(subHostText) && !subHostText.TryGetEnumValue(out subHost))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", subHostText, channelId);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a Dante source descriptor for an input address. It fails with null when no driver
		/// is on the host, the driver has no supported sub-host with inputs, or no input on the
		/// address's sub-host has exactly this address.
		/// </summary>
		public DockingPaneAttributeConditionSet GenerateProject(Address address)
		{
			// Only the first driver found on the host is considered.
			DanteDeviceDriver driver = GetDriversByHost(address.Host).FirstOrDefault();
			if (driver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);
				return null;
			}

			bool isCompensated = compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);
			string name = driver.Name + (isCompensated ? CompensatedSuffix : string.Empty);
			SubHostId? defaultSubHost = FindSupportedSubHost(driver);
			if (!defaultSubHost.HasValue)
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, driver.DanteDeviceClassification.UserFriendlyName);
				return null;
			}

			SubHostId subHost = (SubHostId) address.SubHost;
			List<DeviceIO> inputs = driver.GetDeviceIOCollection(subHost)?.Inputs?.ToList() ?? new List<DeviceIO>();
			// The index only locates the channel; the id uses channel.Number, and the error log
			// shows -1 when no input matches.
			int index = inputs.FindIndex(input => input.ParameterisedNetDomain.Address.Equals(address));
			DeviceIO channel = index >= 0 ? inputs.ElementAtOrDefault(index) : null;
			if (channel == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHost, index, driver.DanteDeviceClassification.UserFriendlyName, address);
				return null;
			}

			return new DockingPaneAttributeConditionSet(BuildChannelId(channel.Number, subHost, defaultSubHost.Value), name, SupportedType);
		}

		/// <summary>
		/// Inverse of GenerateProject: strips the compensated suffix, finds the driver, parses the
		/// channel id and returns that input's address, or null at any failed step.
		/// </summary>
		public Address? ResolveSymbol(DockingPaneAttributeConditionSet source)
		{
			if (!InsertBuilder.Contains(source.Type))
			{
				Log.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);
				return null;
			}

			bool isCompensated = source.Name.EndsWith(CompensatedSuffix);
			// Removes the last occurrence of the suffix, e.g. "Box (Comp)" becomes "Box".
			string driverName = isCompensated ? source.Name.Remove(source.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : source.Name;
			// The driver's compensated state must match the name's suffix, so a compensated and a
			// plain device with the same name resolve to different drivers.
			DanteDeviceDriver driver = GetDriversByName(driverName).FirstOrDefault(candidate => isCompensated == compensatedClassifications.Contains(candidate.DanteDeviceClassification.Name));
			if (driver == null)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", source.Name);
				return null;
			}

			SubHostId? defaultSubHost = FindSupportedSubHost(driver);
			if (!defaultSubHost.HasValue)
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", source.Name, driver.DanteDeviceClassification.UserFriendlyName);
				return null;
			}

			int channelNumber;
			SubHostId subHost;
			if (!TryParseChannelId(source.Id, defaultSubHost.Value, out channelNumber, out subHost))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", source.Id);
				return null;
			}

			// Channels are matched by Number, the same value BuildChannelId wrote, not by list
			// position.
			DeviceIO channel = driver.GetDeviceIOCollection(subHost).Inputs.ToList().FirstOrDefault(input => input.Number == channelNumber);
			if (channel == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", subHost, channelNumber, driver.DanteDeviceClassification.UserFriendlyName, source.Name);
				return null;
			}

			return channel.ParameterisedNetDomain.Address;
		}
	}
}
