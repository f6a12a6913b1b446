/*
 * Keeps network domain names and patch channel display names in step with the path number map and
 * with name blocks. CheckComponent handles one name block. CleanAspect walks every regular of a
 * regularity after the map changes. Both find the domain nested under the local sub-host address
 * and build a name from the mapped display number, adding the long name when it has been edited.
 * They write that name to the domain, and to PatchChannelNameRegistry when the regularity is a
 * patch one. Regularities that do not map to a sub-host id are skipped or asserted against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.PatchRouting;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace AudioServer
{
	static class BitmapConverter
	{
		/// <summary>
		/// Returned by SortVector in place of a number when a regular has no mapped display number.
		/// When BuildDomainName sees it, the domain gets this text and no long name.
		/// </summary>
		public const string nameToken = "Not in use";
 
		/// <summary>
		/// For example, regular 3 mapped to display 12 with an edited long name "Vox" returns "12
		/// Vox" with displayName "Vox". An unedited name returns "12". Once the edit status is not
		/// Default, displayName takes the long name even if that name is blank or null, while the
		/// return value stays the bare number.
		/// </summary>
		static string BuildDomainName(AssignerRegularity regularity, int regular, NameBlock block, out string displayName, out int displayNumber)
		{
			string number = SortVector(regularity, regular, out displayNumber);
			displayName = number;
			if (number == BitmapConverter.nameToken)
			{
				return number;
			}
 
			if (block == null)
			{
				return number;
			}
 
			NameValueEventArgs nameArgs = block.CurrentName;
			if (nameArgs == null)
			{
				return number;
			}
 
			if (nameArgs.LongNameEditStatus == NameEditStatus.Default)
			{
				return number;
			}
 
			string longName = nameArgs.LongName;
			displayName = longName;
			if (!string.IsNullOrWhiteSpace(longName))
			{
				return string.Format("{0} {1}", number, longName);
			}
	 
			return number;
		}
 
		public static void CheckComponent(NameBlock block)
		{
			PriroraAssert.Assert(block != null, "nameProcessingBlock != null");
			AssignerRegularity regularity = block.Regularity;
 
			// Only sub-host regularities have domains that GetSubHostAddress can address, and that
			// method asserts this.
			if (!regularity.MapsToSubHostId())
			{
				return;
			}
 
			int regular = block.Regular;
			Domain domain = GetDomain(GetSubHostAddress(regularity), regular);
 
			if (domain != null)
			{
				string displayName;
				int displayNumber;
				domain.Name = BuildDomainName(regularity, regular, block, out displayName, out displayNumber);
				UpdatePatchChannelName(displayNumber, regularity, displayName);
			}
		}
 
		public static void CleanAspect(AssignerRegularity regularity)
		{
			PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");
 
			PathNumMapViewerControl viewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
			if (viewerControl == null)
			{
				return;
			}
 
			IReadOnlyList<int> displayNumbers = viewerControl.DisplayNumbers;
			if (displayNumbers == null)
			{
				return;
			}
 
			Address address = GetSubHostAddress(regularity);
			// Regulars serve as indices into DisplayNumbers, so the loop stops at its count. A
			// regular with no domain is skipped. A regular with no path gets a null block and
			// therefore a bare-number name.
			for (int regular = AssignerRegularityHelper.Min(regularity); regular < displayNumbers.Count; regular++)
			{
				Domain domain = GetDomain(address, regular);
				if (domain != null)
				{
					NameBlock block = FindBridgeBlock(regularity, regular);
					string displayName;
					int displayNumber;
					domain.Name = BuildDomainName(regularity, regular, block, out displayName, out displayNumber);
					UpdatePatchChannelName(displayNumber, regularity, displayName);
				}
			}
		}
 
		/// <summary>
		/// The regular indexes the viewer's DisplayNumbers. With no viewer, regular 5 yields "5". A
		/// regular past the list yields nameToken and leaves displayNumber as the regular. An entry
		/// of -1 also yields nameToken, but leaves displayNumber at -1.
		/// </summary>
		public static string SortVector(AssignerRegularity regularity, int regular, out int displayNumber)
		{
			displayNumber = regular;
			PathNumMapViewerControl viewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
			if (viewerControl == null)
			{
				return regular.ToString(CultureInfo.InvariantCulture);
			}
 
			IReadOnlyList<int> displayNumbers = viewerControl.DisplayNumbers;
			if (regular < displayNumbers.Count)
			{
				displayNumber = displayNumbers[regular];
				if (displayNumber != -1)
				{
					return displayNumber.ToString(CultureInfo.InvariantCulture);
				}
			}
 
			return BitmapConverter.nameToken;
		}
 
		static void UpdatePatchChannelName(int displayNumber, AssignerRegularity regularity, string displayName)
		{
			// A null displayName, which comes from a null long name, leaves the registry
			// untouched.
			if (displayName != null
				&& PatchChannelNameRegistry.Instance.IsValidPatchRegularity(regularity))
			{
				PatchChannelNameRegistry.Instance.AddOrUpdateDisplayNameForChannel(displayNumber, regularity, displayName);
			}
		}
 
		static NameBlock FindBridgeBlock(AssignerRegularity regularity, int regular)
		{
			Path path = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(regularity, regular);
			if (path == null)
			{
				return null;
			}
 
			return QuoteActivity(path);
		}
 
		public static NameBlock QuoteActivity(Path path)
		{
			PriroraAssert.Assert(path != null, "path != null");
 
			return path.GetProcessingBlock(Path.ProcessingBlockType.NameBlock) as NameBlock;
		}
 
		static Address GetSubHostAddress(AssignerRegularity regularity)
		{
			PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");
 
			// Combines the local host id with the regularity's sub-host id, narrowed to ushort.
			return new Address(NetManager.Instance.LocalId, (ushort)regularity.ToSubHostId());
		}
 
		static Domain GetDomain(Address subHostAddress, int regular)
		{
			// Each regular becomes a nested address under the sub-host, with no IO style.
			Address address = subHostAddress.CreateNested((ushort)regular, RoutingAssignerArgs.IoStyle.None);
			return NetManager.Instance.Domains.GetDomain(address);
		}
	}
}
