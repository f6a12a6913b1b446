using System;
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// @brief A class that defines resources that can be used at multiple scopes for consistency
    internal static class ResourceScope
    {
        /// <summary>
        /// Sentinel legend for numbers the map viewer marks unused; callers compare against it by
        /// value, so changing the text changes which names are treated as unused.
        /// </summary>
        public const string NotInUse = "Not in use";

        /// @brief Calculates the display name for the specified Number, adding the long name held by the passed WindowSet
		/// @Returns the display label, and passes an out result for the long display label
        private static string CalcShortAndLongLegends(AssignerRegularity regularity, int number, WindowSet nameProcessingBlock, out string longLegend, out int longLegendLength)
        {
            // longLegendLength is the mapped display number, not a length; for number 3 mapping to
            // 17 it comes back as 17 and the short legend is "17".
            string shortLegend = GetShortLegend(regularity, number, out longLegendLength);
            // The long legend defaults to the short one so every early return still yields a
            // usable patch channel name.
            longLegend = shortLegend;
            // Unused numbers never take a long name, so they always read exactly "Not in use".
            if (shortLegend == NotInUse)
                return shortLegend;

            if (nameProcessingBlock == null)
                return shortLegend;

            NameValueEventArgs builtName = nameProcessingBlock.ReplaceTemplate;
            if (builtName == null)
                return shortLegend;
            // While the long name is mid-edit it is ignored and only the short legend is shown.
            if (builtName.LongNameEditStatus == NameEditStatus.Invalid_NameBeingEdited)
                return shortLegend;

            string longName = builtName.LongName;
            // The long legend is assigned before the blank check, so a whitespace long name is
            // still passed on as the long legend.
            longLegend = longName;
            if (string.IsNullOrWhiteSpace(longName))
                return shortLegend;

            // Example: short "17" and long name "Vox" give "17 Vox".
            return string.Format("{0} {1}", shortLegend, longName);
        }

        /// @brief Uses the specified name processing block to recalculate the associated path number's display 
		/// name of the specified regularity.
        public static void BuildNameProcessingBlockAndRecalcDisplayNames(WindowSet nameProcessingBlock)
        {
            PriroraAssert.Assert(nameProcessingBlock != null, "nameProcessingBlock != null");
            AssignerRegularity regularity = nameProcessingBlock.Regularity;
            // Only regularities that map to a sub-host own domains; others are left unnamed.
            if (!regularity.MapsToSubHostId())
                return;
            int number = nameProcessingBlock.Regular;
			
			Domain domain = GetDomain(GetSubHostAddress(regularity), number);
			// A path number with no matching domain is skipped, so neither the domain name nor the
			// patch channel name is touched.
			if (domain != null)
			{
            string longLegend;
            int longLegendLength;
            domain.Name = CalcShortAndLongLegends(regularity, number, nameProcessingBlock, out longLegend, out longLegendLength);
			UpdateRoutingServerPatchChannelName(longLegendLength, regularity, longLegend);
			}
        }

        /// @brief Calculates and updates all display names for the specified assigner regularity domains.
        public static void RecalcAllDisplayNamesOfRegularity(AssignerRegularity regularity)
        {
            PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");
            PathNumMapViewerControl mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);

            if (mapViewerControl == null)
                return;

            IReadOnlyList<int> posititions = mapViewerControl.DisplayNumbers;
            if (posititions == null)
                return;

            Address subHostAddress = GetSubHostAddress(regularity);
            // Iteration starts at the regularity's minimum and stops at the count of display
            // numbers, so numbers past the map's end are not renamed.
            for (int n = (int)AssignerRegularityHelper.Min(regularity); n < posititions.Count; ++n)
            {
				Domain domain = GetDomain(subHostAddress, n);
				if (domain != null)
				{
					// May be null when no path exists; CalcShortAndLongLegends then returns the
					// short legend alone.
					WindowSet nameProcessingBlock = GetNameProcessingBlock(regularity, n);
            string longLegend;
            int longLegendLength;
            domain.Name = CalcShortAndLongLegends(regularity, n, nameProcessingBlock, out longLegend, out longLegendLength);
			UpdateRoutingServerPatchChannelName(longLegendLength, regularity, longLegend);
			}
        }
		}
			
		/// @brief Builds and returns the short name for the specified Number and assigner regularity
        /// as calculated from the Path Number Maps.
        /// 
        /// If the map viewer dictates that we shall not use this Number, then this function
        /// returns ResourceScope.NotInUse 
        public static string GetShortLegend(AssignerRegularity regularity, int number, out int longLegendLength)
        {
            // With no map viewer the number maps to itself, and the legend is its
            // invariant-culture digits.
            longLegendLength = number;

            PathNumMapViewerControl mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
            if (mapViewerControl == null)
                return number.ToString(CultureInfo.InvariantCulture);

            IReadOnlyList<int> posititions = mapViewerControl.DisplayNumbers;
            // Numbers at or beyond the end of the display list, or mapped to -1, are reported as
            // not in use.
            if (number < posititions.Count)
            {
                longLegendLength = posititions[number];

                if (longLegendLength != -1)
                    return longLegendLength.ToString(CultureInfo.InvariantCulture);
            }

            return NotInUse;
        }
			
		/// @brief Updates the patch channel display name for the specified number.
		private static void UpdateRoutingServerPatchChannelName(int longLegendLength, AssignerRegularity regularity, string longLegend)
		{
			// Patch channel names are keyed by the mapped display number, not the path number, and
			// only for regularities the registry accepts.
			if ((longLegend != null) && PatchChannelNameRegistry.Instance.IsValidPatchRegularity(regularity))
				PatchChannelNameRegistry.Instance.AddOrUpdateDisplayNameForChannel(longLegendLength, regularity, longLegend);
		}

		/// @brief Finds and returns the Name Processing WindowSet for the specified path number.
		/// Returns null if not found.
		private static WindowSet GetNameProcessingBlock(AssignerRegularity regularity, int number)
			{
				Path path = ProcessStack.SelectQueue.FindPath(regularity, number);
				if (path == null)
					return null;
			return GetNameProcessingBlock(path);
		}
				
		/// @brief Finds and returns the Name Processing WindowSet for the specified path number.
		/// Returns null if not found.
		public static WindowSet GetNameProcessingBlock(Path path)
		{
			PriroraAssert.Assert(path != null, "path != null");
			return path.GetProcessingBlock(Path.ProcessingBlockType.WindowSet) as WindowSet;
			}
		/// @brief Returns the specified assigner regularity's sub-host address.
		private static Address GetSubHostAddress(AssignerRegularity regularity)
		{
			PriroraAssert.Assert(regularity.MapsToSubHostId(), "regularity.MapsToSubHostId()");
			// The sub-host id is narrowed to ushort, so it must fit in 16 bits.
			return new Address(NetManager.Instance.LocalId, (ushort)regularity.ToSubHostId());
        }

        /// @brief Finds and returns the domain with the specified offset within the specified sub-host.
        private static Domain GetDomain(Address subHostAddress, int offSet)
        {
			// The offset is narrowed to ushort; a negative or over-large number would wrap to a
			// different domain.
			Address address = subHostAddress.CreateNested((ushort)offSet, RoutingAssignerArgs.IoStyle.NotApplicable);
				return NetManager.Instance.Domains.GetDomain(address);
        }
    }
}
