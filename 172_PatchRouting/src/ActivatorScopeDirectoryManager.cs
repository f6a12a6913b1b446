/*
 * Translates between a network address and a console channel description (type, name, index) in
 * both directions. SortStore reads the component and its parent Io, rejects incompatible
 * sub-hosts, decides Path versus plain channel, maps the slot to a display number and formats the
 * three strings. DisconnectEditor goes the other way: it parses the channel ID, picks the matching
 * root sub-host, maps the display number back to a slot, then walks slot, input Io and leg to
 * reach an address. ChannelMatcher is filled in step by step so each lookup uses the criteria set
 * just before it.
 */
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
	internal class ActivatorScopeDirectoryManager : PackageLoaderDirectoryManager
	{
		// Prefix of a channel number that indicates a Path channel.
		private const string PathChannelPrefix = "*";
		// The whole channel number consists of digits, with the possible asterisk prefix, which indicates Path channels.
		private const string ChannelIdPattern = @"(\*?)(\d+)";

		/// <summary>
		/// The same regularity pair is used when mapping slot to display number and back, so the
		/// two translation directions only stay inverse while both methods use these constants.
		/// </summary>
		private const AssignerRegularity ChannelRegularity = (AssignerRegularity)6;
		private const AssignerRegularity PathRegularity = (AssignerRegularity)14;
		/// <summary>
		/// Used in DisconnectEditor to build the address of the single Io under a slot that counts
		/// as the channel's input.
		/// </summary>
		private const RoutingAssignerArgs.IoStyle InputIoStyle = (RoutingAssignerArgs.IoStyle)2;

		public ActivatorScopeDirectoryManager()
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

		private static DomainsManager NetDomains => NetManager.Instance.Domains;

		/// <summary>
		/// Appends the number first, then inserts the prefix at the front, so 12 with isPath gives
		/// "*12" and 12 without gives "12"; a null number gives an empty string even when isPath is
		/// set.
		/// </summary>
		private string FormatChannelId(int? channelNumber, bool isPath)
		{
			var builder = new StringBuilder();
			if (channelNumber.HasValue)
			{
				builder.Append(channelNumber);
				if (isPath)
				{
					builder = builder.Insert(0, PathChannelPrefix);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Outputs are reset to 0 and false before any return, so callers see those values on
		/// failure; for example "*12" yields 12 and true, "7" yields 7 and false.
		/// </summary>
		private bool TryParseChannelId(string channelId, out int channelNumber, out bool isPath)
		{
			channelNumber = 0;
			isPath = false;

			Match match = Regex.Match(channelId, ChannelIdPattern);
			if (!match.Success || match.Groups.Count != 3)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Channel Number invalid length.");
				return false;
			}

			// With no asterisk the first group still succeeds with an empty match, so the
			// comparison with the prefix is what decides isPath.
			isPath = match.Groups[1].Success && match.Groups[1].Value.Equals(PathChannelPrefix);
			// A digit run beyond the int range matches the pattern but fails here.
			if (!int.TryParse(match.Groups[2].Value, out channelNumber))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Cannot parse channel number from \"{0}\" (ID: \"{1}\")", match.Groups[2].Value, channelId);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns an empty string when the registry has no name for the display number; otherwise
		/// the component name is appended only when the Io holds more than one sub-domain.
		/// </summary>
		private string BuildChannelName(Io io, Component component, int displayNumber, AssignerRegularity regularity)
		{
			string channelName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(displayNumber, regularity);
			var builder = new StringBuilder();
			if (channelName != null)
			{
				builder.Append(channelName);
				// A null Io or sub-domain list makes the comparison false, which is treated like a
				// single sub-domain.
				if (io?.SubDomains?.Count() > 1)
				{
					builder.Append(" ");
					builder.Append(component.Name);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// The error output is never set to a non-null value here; the only null result comes from
		/// the sub-host compatibility check.
		/// </summary>
		public PaneStreamDirectoryManager SortStore(Address address, out string error)
		{
			error = null;

			Component component = NetDomains.GetDomain(address) as Component;
			Io io = NetDomains.GetDomain(address.CreateNester()) as Io;

			ushort channelNumber = address.Slot;
			SubHostID componentSubHostID = (SubHostID) address.SubHost;
			if (!SymbolProviderDirectoryManager.BatchBuildServer(componentSubHostID))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"SubHost {0} is not compatible with channel path (Address: {1})", componentSubHostID, address);
				return null;
			}

			// True only when PathRegularity converts to a sub-host ID and that ID equals the
			// address's sub-host; every other compatible sub-host is treated as a plain channel.
			bool isPath = SubHostIdAssignerRegularityExtensions.ToSubHostId(PathRegularity, out SubHostID pathSubHostId)
				&& pathSubHostId.Equals(componentSubHostID);

			int displayNumber = PathNumMapViewer.TheViewer
				  .GetDisplayNumber(isPath
						? PathRegularity
						: ChannelRegularity, channelNumber);

			string type = FormatChannelId(displayNumber, isPath);

			// The name is left empty unless the Io has several sub-domains, which matches when
			// BuildChannelName adds a suffix.
			string name = io?.SubDomains?.Count() > 1
				? address.Component.ToString()
				: string.Empty;

			string index = BuildChannelName(io, component, displayNumber,
				isPath ? PathRegularity : ChannelRegularity);

			return new PaneStreamDirectoryManager(type, name, index);
		}

		/// <summary>
		/// Sets error only when the slot or the leg cannot be found; the other failures return null
		/// with error still null.
		/// </summary>
		public Address? DisconnectEditor(PaneStreamDirectoryManager channel,
			out string error)
		{
			var matcher = new ChannelMatcher();

			error = null;

			int channelNumber;
			bool isPath;
			if (!TryParseChannelId(channel.Id, out channelNumber, out isPath))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", channel.Id);
				return null;
			}

			SubHost channelSubHost = NetDomains.GetDomain(isPath
					? SymbolProviderDirectoryManager.rootLog
					: SymbolProviderDirectoryManager.firstAddress)
				   as SubHost;
			if (channelSubHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");
				return null;
			}

			// Converts the parsed display number back to a slot number, the inverse of the mapping
			// used in SortStore.
			matcher.Slot =
				PathNumMapViewer.TheViewer.GetRegular(
						isPath
						? PathRegularity
						: ChannelRegularity,
						channelNumber);

			Slot channelSlot = channelSubHost.SubDomains.FirstOrDefault(matcher.MatchesSlot) as Slot;
			if (channelSlot == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", matcher.Slot);
				error = "channel not configured";
				return null;
			}

			matcher.IoAddress = channelSlot.Address.CreateNested(1, InputIoStyle);
			Io io = channelSlot.SubDomains.FirstOrDefault(matcher.MatchesIo) as Io;
			if (io == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channel {0} IO Input A", matcher.Slot);
				return null;
			}

			// The channel's Index is read as the leg number; an empty or non-numeric value falls
			// back to leg 1.
			if (string.IsNullOrEmpty(channel.Index) || !int.TryParse(channel.Index, out matcher.Leg))
			{
				matcher.Leg = 1;
			}

			Domain leg = io.SubDomains.FirstOrDefault(matcher.MatchesLeg);
			if (leg == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channel {0} Leg {1}", matcher.Slot, matcher.Leg);
				error = "channel format mismatch";
				return null;
			}
			return leg.Address;
		}

		#region Nested Classes
		private sealed class ChannelMatcher
		{
			public int? Slot;
			public Address IoAddress;
			public int Leg;


			internal bool MatchesSlot(Domain domain)
			{
				// Slot is nullable, so while it is null this lifted comparison is false and no
				// slot matches.
				return domain.Address.Slot == Slot;
			}

			internal bool MatchesIo(Domain domain)
			{
				return domain.Address.Equals(IoAddress);
			}

			internal bool MatchesLeg(Domain domain)
			{
				return domain.Index == Leg;
			}
		}
		#endregion // Nested Classes
	}
}
