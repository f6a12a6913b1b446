/*
 * Translates in both directions between a console channel's address in the domain tree and a
 * channel record made of an ID, a leg and a description. AttachWindow checks the sub-host of a
 * selected address, maps its slot to a user-facing channel number, formats that as an ID with a
 * "*" prefix for console numbering, and builds a description from the channel's registered display
 * name. CopyBuilder reverses this: it parses the ID, picks the console or system channels
 * sub-host, finds the slot, then its primary Input A IO, then the leg by index, and returns that
 * leg's address. Each failure logs and returns null. Some failures also set contextDescription for
 * the caller.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

using PRIRORA.Utils;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;

namespace PatchRouting
{
	/// <summary>
	/// Helper to retrieve information about console Channel connection.
	/// </summary>
	class ConnectionTreeOutlineAttribute : ContextInvokerOutlineAttribute
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ConsoleChannelDestinationTranslator");

		/// <summary>
		/// Marks an ID as using console numbering rather than system numbering; FormatChannelId
		/// adds it and TryParseChannelId detects it.
		/// </summary>
		private const string ConsolePrefix = "*";
		/// <summary>
		/// Group 1 captures an optional "*" and group 2 the digits; the match is not anchored, so
		/// "ch*12x" still yields console channel 12.
		/// </summary>
		private const string ChannelIdPattern = @"(\*?)(\d+)";

		private static DomainsManager Domains => NetManager.Instance.Domains;

		public ControlSetOutlineAttribute AttachWindow(Address selectedAddress, out string contextDescription)
		{
			// Stays null on every path of this method.
			contextDescription = null;
			var controller = Domains.GetDomain(selectedAddress) as Component;
			Io ioDomain = Domains.GetDomain(selectedAddress.CreateNester()) as Io;
			var subHost = (SubHostID)selectedAddress.SubHost;

			if (!EditorListOutlineAttribute.RegisterTreeNode(subHost))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"SubHost {0} is not compatible with channel path (Address: {1})", subHost, selectedAddress);
				return null;
			}
			SubHostID consoleBpsSubHostId;
			// True only when the Console regularity maps to a sub-host ID equal to the selected
			// sub-host; it then selects console numbering for both the channel number and the
			// description.
			bool consoleOnly = AssignerRegularity.Console.ToSubHostId(out consoleBpsSubHostId) && consoleBpsSubHostId.Equals(subHost);

			var channel = PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(
				consoleOnly ? AssignerRegularity.Console : AssignerRegularity.System,
				(int)selectedAddress.Slot);
			var channelId = FormatChannelId(channel, consoleOnly);

			string destLeg, method;
			// The null-conditional chain gives null when either part is null, and null > 1 is
			// false, so a missing IO domain gives an empty leg.
			if (ioDomain?.SubDomains?.Count() > 1)
			{
				destLeg = selectedAddress.Component.ToString();
			}
			else
			{
				destLeg = string.Empty;
			}
			method = BuildDescription(ioDomain, controller, channel, 
				consoleOnly ? AssignerRegularity.Console : AssignerRegularity.System);

			return new ControlSetOutlineAttribute(channelId, destLeg, method);
		}

		/// <summary>
		/// For example, 12 with forConsole gives "*12", without it "12"; a null number gives an
		/// empty string and no prefix.
		/// </summary>
		private string FormatChannelId(int? channelNumber, bool forConsole)
		{
			StringBuilder result = new StringBuilder();
			if (channelNumber != null)
			{
				result.Append(channelNumber);
				if (forConsole)
				{
					result = result.Insert(0, ConsolePrefix);
				}
			}
			return result.ToString();
		}

		private bool TryParseChannelId(string channelId, out int channelNumber, out bool forConsole)
		{
			channelNumber = 0;
			forConsole = false;

			Match m = Regex.Match(channelId, ChannelIdPattern);
			if (!m.Success || m.Groups.Count != 3)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Channel Number invalid length.");
				return false;
			}

			// Group 1 succeeds even when it matched nothing, so comparing its value is what tells
			// "*12" from "12".
			forConsole = m.Groups[1].Success && m.Groups[1].Value.Equals(ConsolePrefix);
			// Fails for digit runs too large for Int32, for example "99999999999".
			if (!Int32.TryParse(m.Groups[2].Value, out channelNumber))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Cannot parse channel number from \"{0}\" (ID: \"{1}\")", m.Groups[2].Value, channelId);
				return false;
			}
			return true;
		}

		private string BuildDescription(
			Io ioDomain,
			Component controller,
			int channelNumber,
			AssignerRegularity regularity)
		{
			// Without a registered display name the result is empty, even when the IO has several
			// sub-domains.
			var portNickname = PatchChannelNameRegistry.Instance.GetDisplayNameForChannel(channelNumber, regularity);
			var result = new StringBuilder();

			if (portNickname != null)
			{
				result.Append(portNickname);
				// The controller name is appended after a space only when the IO has more than one
				// sub-domain.
				if (ioDomain?.SubDomains?.Count() > 1)
				{
					result.Append(" ");
					result.Append(controller.Name);
				}
			}
			return result.ToString();
		}

		public System.Nullable<Address> CopyBuilder(ControlSetOutlineAttribute channelInfo, out string contextDescription)
		{
			ChannelSearch search = new ChannelSearch(); // To access in the predicate

			contextDescription = null;

			// ByChannelID
			int channelNumber;
			bool forConsole;
			if (!TryParseChannelId(channelInfo.Id, out channelNumber, out forConsole))
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to parse ChannelID \"{0}\"", channelInfo.Id);
				return null;
			}

			// GetChannelForID
			var channelsHost = Domains.GetDomain(forConsole ? EditorListOutlineAttribute.userDataMap : EditorListOutlineAttribute.lastLog) as SubHost;
			if (channelsHost == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channels SubHost");
				return null;
			}
			// Maps the user-facing channel number back to a slot number, which MatchesSlot
			// compares against each sub-domain's slot.
			search.slot = PathNumberMapViewer.PathNumMapViewer.TheViewer.GetRegular(
				forConsole ? AssignerRegularity.Console : AssignerRegularity.System, channelNumber);
			var channelSlot = channelsHost.SubDomains.FirstOrDefault(search.MatchesSlot) as Slot;
			if (channelSlot == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channel {0} Slot", search.slot);
				contextDescription = "channel not configured";
				return null;
			}
			// Only the primary Input A IO under the slot is searched; other IO categories are
			// never tried.
			search.inputAddress = channelSlot.Address.CreateNested((ushort)IoCategory.InputA, IoStyle.Primary);

			// GetChannelLeg
			var channelInput = channelSlot.SubDomains.FirstOrDefault(search.MatchesInputAddress) as Io;
			if (channelInput == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channel {0} IO Input A", search.slot);
				return null;
			}

			// An empty or unparseable index falls back to leg 1, so "" and "abc" both select leg
			// 1.
			if (String.IsNullOrEmpty(channelInfo.Index) || !Int32.TryParse(channelInfo.Index, out search.legIndex))
			{
				search.legIndex = 1;
			}
			var channelLeg = channelInput.SubDomains.FirstOrDefault(search.MatchesLegIndex);
			if (channelLeg == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
					"Failed to retrieve Channel {0} Leg {1}", search.slot, search.legIndex);
				contextDescription = "channel format mismatch";
				return null;
			}

			return channelLeg.Address;
		}

		private sealed class ChannelSearch
		{
			/// <summary>
			/// Compared with lifted equality in MatchesSlot, so a null value matches no slot that
			/// has a number.
			/// </summary>
			public int? slot;
			public Address inputAddress;
			public int legIndex;

			internal bool MatchesSlot(Domain domain)
			{
				var address = domain.Address;
				return address.Slot == this.slot;
			}

			internal bool MatchesInputAddress(Domain domain)
			{
				return domain.Address.Equals(inputAddress);
			}

			internal bool MatchesLegIndex(Domain domain)
			{
				return domain.Index == legIndex;
			}
		}
	}
}
