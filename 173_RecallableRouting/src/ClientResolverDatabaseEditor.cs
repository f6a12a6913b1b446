/*
 * Converts between the Address of a channel path and a record built from a channel index,
 * component text and display name, and back from a record's Id and Index to an Address.
 * InsertXmlFile reads the Component and Io domains at the address, decides Tx or Rx from its
 * SubHost and turns the slot into a display number with an optional "*" prefix for Tx.
 * BatchBuildMemory parses such an Id and walks from the Tx or Rx SubHost domain down through Slot,
 * Io input A and leg index to the leg's address. Each failed step is logged and returns null. Both
 * directions read the shared NetManager domains and the PathNumMapViewer singleton.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RecallableRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace RecallableRouting
{
	internal class ClientResolverDatabaseEditor : ActivityResolverDatabaseEditor
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

		/// <summary>
		/// BuildChannelIndex prepends this marker for Tx channels, and TryParseChannelId reads it
		/// back to set isTx.
		/// </summary>
		private const string TxPrefix = "*";

		/// <summary>
		/// The backslash escapes the prefix, so the pattern reads (\*?)(\d+): group 1 is an
		/// optional literal "*" and group 2 is the digit run.
		/// </summary>
		private const string ChannelIdPattern = @"(\" + TxPrefix + @"?)(\d+)";

		/// <summary>
		/// This is read through NetManager.Instance on every access rather than cached.
		/// </summary>
		private static DomainsManager Domains => NetManager.Instance.Domains;

		public ClientResolverDatabaseEditor()
		{}

		/// <summary>
		/// A null number gives an empty string, and the prefix is added only when a number exists.
		/// For example, 5 with isTx gives "*5", and 5 without it gives "5".
		/// </summary>
		private string BuildChannelIndex(int? channelNumber, bool isTx)
		{
			StringBuilder result = new StringBuilder();
			if (channelNumber != null)
			{
				result.Append(channelNumber);
				if (isTx)
				{
					result = result.Insert(0, TxPrefix);
				}
			}

			return result.ToString();
		}

		/// <returns>whether the processing was successful.</returns>
		private bool TryParseChannelId(string channelId, out int channelNumber, out bool isTx)
		{
			// The out values are set before any return, so a failed parse leaves channelNumber 0
			// and isTx false.
			channelNumber = default(int);
			isTx = false;
			
			Match match = Regex.Match(channelId, ChannelIdPattern);
			if (!match.Success || match.Groups.Count != 3)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Version Number invalid length.");
				return false;
			}

			// Group 1 also succeeds on an empty match, so the value check is what decides. For
			// example, "*12" gives isTx true, while "12" gives isTx false because group 1 is
			// empty.
			isTx = match.Groups[1].Success && match.Groups[1].Value.Equals(TxPrefix);

			// Digit runs too large for an int, such as "99999999999", match the pattern but fail
			// here.
			if (!int.TryParse(match.Groups[2].Value, out channelNumber))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", match.Groups[2].Value, channelId);

				return false;
			}

			return true;
		}

		/// <summary>
		/// This returns an empty string when the registry has no display name for the channel.
		/// Otherwise it returns the display name, with the component name appended only when the Io
		/// domain has more than one sub-domain.
		/// </summary>
		private string BuildChannelName(Io ioDomain, Component component, int channelNumber, AssignerRegularity regularity)
		{
			string channelName = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, regularity);
			StringBuilder stb = new StringBuilder();
			if (channelName != null)
			{
				stb.Append(channelName);
				// Null domains or null SubDomains make the comparison false, so no component name
				// is appended.
				if (ioDomain?.SubDomains?.Count() > 1)
				{
					stb.Append(" ");
					stb.Append(component.Name);
				}
			}

			return stb.ToString();
		}

		/// <returns>the ID this translator should use as the CustomName for the resolver, or null if there is no usage.</returns>
		public PackageAttributeDatabaseEditor InsertXmlFile(Address address)
		{
			Component inputDomain = Domains.GetDomain(address) as Component;
			// The Io domain is looked up at address.CreateNester(), while the Component domain
			// comes from the address itself.
			Io ioDomain = Domains.GetDomain(address.CreateNester()) as Io;
			SubHostID aggregateSubHost = (SubHostID)address.SubHost;
			// Addresses whose SubHost fails JoinCondition produce no record.
			if (!StreamSettingsDatabaseEditor.JoinCondition(aggregateSubHost))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SubHost {0} is not compatible with channel path (Address: {1})", aggregateSubHost, address);
				return null;
			}

			// hacky rx and tx detection is redundant since we should only get here with Tx or Rx channel resolvers.
			bool isTx = SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.DanteTx, out SubHostID txSubHost) && txSubHost.Equals(aggregateSubHost);

			// The slot is mapped to the user-facing display number for the Tx or Rx regularity,
			// and that number feeds both the index and the name.
			int channelID = PathNumMapViewer.TheViewer.GetDisplayNumber(isTx ? AssignerRegularity.DanteTx : AssignerRegularity.DanteRx, (int)address.Slot);

			string index = BuildChannelIndex(channelID, isTx);

			// The component address text is kept only when the Io domain has several sub-domains,
			// which is the same rule BuildChannelName uses for the name.
			string component = ioDomain?.SubDomains?.Count() > 1 ? address.Component.ToString() : string.Empty;

			string name = this.BuildChannelName(ioDomain, inputDomain, channelID, isTx ? AssignerRegularity.DanteTx : AssignerRegularity.DanteRx);

			return new PackageAttributeDatabaseEditor(index, component, name);
		}

		/// <param name="record">the datarecall ID text.</param>
		/// <returns>the address of the resolver that is set as the DataRecall dialog, or null if there is no dialog set.</returns> 
		public Address? BatchBuildMemory(PackageAttributeDatabaseEditor record)
		{
			// The Id must look like "*7" or "7", and the prefix selects the Tx or Rx SubHost
			// domain below.
			if (!this.TryParseChannelId(record.Id, out int channelNum, out bool isTx))
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", record.Id);
				return null;
			}

			SubHost channels = Domains.GetDomain(isTx ? StreamSettingsDatabaseEditor.timerHandle : StreamSettingsDatabaseEditor.firstLog) as SubHost;
			if (channels == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve Channels SubHost");

				return null;
			}

			// GetRegular turns the parsed display number back into a slot number, which is
			// compared against each Slot child's address.
			int? devicePatch = PathNumMapViewer.TheViewer.GetRegular(isTx ? AssignerRegularity.DanteTx : AssignerRegularity.DanteRx, channelNum);
			Slot channelDomain = channels.SubDomains.FirstOrDefault(a => a.Address.Slot == devicePatch) as Slot;
			if (channelDomain == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve Channel {0} Slot", devicePatch);

				return null;
			}

			// Only IO style A at nested position 1 is searched, so other IO styles are never
			// returned.
			Address protocolAddress = channelDomain.Address.CreateNested(1, RoutingAssignerArgs.IoStyle.A);
			Io ioDomain = channelDomain.SubDomains.FirstOrDefault(a => a.Address.Equals(protocolAddress)) as Io;
			if (ioDomain == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve Channel {0} IO Input A", devicePatch);

				return null;
			}

			// loosely treat the custom name as an index. invalid number or other indexes are accepted.
			if (string.IsNullOrEmpty(record.Index) || !int.TryParse(record.Index, out int indexChannelNumber))
			{
				// An empty or non-numeric Index falls back to leg 1, so "" and "A" both select leg
				// 1.
				indexChannelNumber = 1;
			}

			// The leg is matched on each sub-domain's Index property, not on its position in the
			// list.
			Domain channelPathDomain = ioDomain.SubDomains.FirstOrDefault(a => a.Index == indexChannelNumber);
			if (channelPathDomain == null)
			{
				Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to retrieve Channel {0} Leg {1}", devicePatch, indexChannelNumber);

				return null;
			}

			return channelPathDomain.Address;
		}
	}
}
