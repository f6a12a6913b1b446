/*
 * Extension methods that read a layer as pages of twelve positions, where each position resolves
 * through DisconnectEditor to a type and a connector number. SearchPartition lists a page's
 * entries padded to twelve. PrintStub, ExitActivator and DeployIcon produce long-label text,
 * stopping at the first break in a single type. UncheckMethod and DisconnectAspect produce
 * short-label text across several types using QuoteReference. Both text forms compress consecutive
 * display numbers into ranges and fall back to "Misc" when the range cannot be summarised.
 * GenerateDockingPane picks a page colour from its first position, and DisableWindow counts pages.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.PathNumberMapViewer;
using System;
using System.Text;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public static class PaneLayout
    {
        /// <summary>
        /// Returned instead of a label when a range mixes types, contains a failed lookup, or the
        /// short text is too long.
        /// </summary>
        public const string nextPropStore = "Misc";
        /// <summary>
        /// Default page colour, also passed to the colour table as its fallback.
        /// </summary>
        public const LedColourType syncObjectCache = LedColourType.White;
        private const int ConnectorsPerPage = 12;

        public static List<RegularAndRegularity> SearchPartition(this TeltanexEventArgs layer, int page)
        {
            if (page < AssignerRegularityHelper.Min(AssignerRegularity.ConnectorPageRack))
            {
                return null;
            }
            // The page becomes a position offset through ToIndex for the ConnectorPageRack
            // regularity, multiplied by twelve.
            int fromIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.ConnectorPageRack, page) *
                            ConnectorsPerPage;
            int looptoIndex = fromIndex + ConnectorsPerPage;
            int updateCounter = layer.GenerateOutline();
            // Returns null for a page that starts at or past the layer's GenerateOutline count, as
            // well as for a page below the minimum.
            if (fromIndex >= updateCounter)
            {
                return null;
            }
            List<RegularAndRegularity> regularAndRegularities = new List<RegularAndRegularity>();
            for (int i = fromIndex;
                 i < looptoIndex && i < updateCounter;
                 i++)
            {
                int connector;
                AssignerRegularity type;
                if (layer.DisconnectEditor(i, out connector, out type))
                {
                    regularAndRegularities.Add(new RegularAndRegularity(type, connector));
                }
            }
            // Padding is based on the entries collected, not on the positions visited. With 30
            // positions, the page starting at 24 yields at most 6 entries and gets 6 Undefined
            // fillers. A page where every lookup fails stays empty, since 0 % 12 is 0.
            if (regularAndRegularities.Count % ConnectorsPerPage != 0)
            {
                int fillers = ConnectorsPerPage - regularAndRegularities.Count % ConnectorsPerPage;
                for (int i = 0;
                     i < fillers;
                     i++)
                {
                    regularAndRegularities.Add(new RegularAndRegularity(AssignerRegularity.Undefined, 0));
                }
            }
            return regularAndRegularities;
        }

        public static string DeployIcon(this TeltanexEventArgs layer, int fromIndex, int toIndex)
        {
            int connector;
            AssignerRegularity type;
            // If the first position fails or is Undefined, the result is empty.
            if (layer.DisconnectEditor(fromIndex, out connector, out type) && type != AssignerRegularity.Undefined)
            {
                connector = PathNumMapViewer.TheViewer.GetDisplayNumber(type, connector);
                StringBuilder stringBuilder = new StringBuilder(AssignerRegularityHelper.LongLabel(type))
                    .Append(' ')
                    .Append(connector);
                int i = fromIndex + 1;
                AssignerRegularity iType = AssignerRegularity.Undefined;
                int iConnector = connector;
                int lastConnector = connector;
                int startRunConnector = connector;
                // The loop continues while positions resolve to the first type or to Undefined. A
                // failed lookup or a different type ends it early, leaving i below toIndex, and
                // that case returns "Misc".
                for (;
                    i < toIndex &&
                    (layer.DisconnectEditor(i, out iConnector, out iType) && (iType == type || iType == AssignerRegularity.Undefined));
                    i++)
                {
                    if (iType == type)
                    {
                        iConnector = PathNumMapViewer.TheViewer.GetDisplayNumber(iType, iConnector);
                        // Worked example: display numbers 1,2,3,5 produce "1", extend the run to
                        // 3, then on 5 append "-3" and ",5", giving the long label followed by
                        // "1-3,5".
                        if (iConnector != lastConnector + 1)
                        {
                            if (startRunConnector != lastConnector)
                            {
                                stringBuilder.Append('-')
                                    .Append(lastConnector);
                            }
                            stringBuilder.Append(',')
                                .Append(iConnector);
                            startRunConnector = iConnector;
                        }
                        lastConnector = iConnector;
                    }
                    else if (i == toIndex - 1 && startRunConnector != lastConnector)
                    {
                        stringBuilder.Append('-')
                            .Append(lastConnector);
                        startRunConnector = lastConnector;
                    }
                }
                if (i < toIndex)
                {
                    return nextPropStore;
                }
                else
                {
                    // After a full pass, an open run is closed with the last number read. For
                    // 1,2,3 this appends "-3". If that last number started its own run, nothing is
                    // added.
                    if (iType != AssignerRegularity.Undefined && startRunConnector != iConnector)
                    {
                        stringBuilder.Append('-')
                            .Append(iConnector);
                    }
                    return stringBuilder.ToString();
                }
            }
            return String.Empty;
        }

        public static string PrintStub(this TeltanexEventArgs layer, int page)
        {
            int fromIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.ConnectorPageRack, page) *
                            ConnectorsPerPage;
            int toIndex = fromIndex + ConnectorsPerPage;
            return DeployIcon(layer, fromIndex, toIndex);
        }

        public static string DisconnectAspect(this TeltanexEventArgs layer, int fromIndex, int toIndex)
        {
            // Unlike DeployIcon, failed and Undefined positions are skipped here rather than
            // ending the scan, so several types can appear.
            List<int> connectors = new List<int>();
            List<AssignerRegularity> types = new List<AssignerRegularity>();
            int i;
            for (i = fromIndex; i < toIndex; i++)
            {
                int controlNumber;
                AssignerRegularity type;
                if (layer.DisconnectEditor(i, out controlNumber, out type) && type != AssignerRegularity.Undefined)
                {
                    connectors.Add(PathNumMapViewer.TheViewer.GetDisplayNumber(type, controlNumber));
                    types.Add(type);
                }
            }
            if (connectors.Count == 0)
            {
                return String.Empty;
            }
            StringBuilder builder = QuoteReference(connectors, types, false);
            // Short text longer than 60 characters is replaced by "Misc".
            if (builder.Length > 60)
            {
                return nextPropStore;
            }
            return builder.ToString();
        }

        /// <summary>
        /// The two lists are read in parallel by index, so types must have at least as many entries
        /// as numbers. An empty list gives an empty builder. Each change of type starts a new " |
        /// "-separated group, and the same type appearing again later gets its own group.
        /// </summary>
        public static StringBuilder QuoteReference(List<int> numbers, List<AssignerRegularity> types, bool longLabels)
        {
            int elements = numbers.Count;
            StringBuilder builder = new StringBuilder();
            for (int i = 0;
                    i < elements;
                    i++)
            {
                if (i == 0)
                {
                    builder.Append(longLabels
                        ? AssignerRegularityHelper.LongLabel(types[i]) + " " + numbers[i]
                        : AssignerRegularityHelper.Label(types[i]) + " " + numbers[i]);
                }
                else if (types[i] != types[i - 1])
                {
                    builder.Append(longLabels
                        ? " | " + AssignerRegularityHelper.LongLabel(types[i]) + " " + numbers[i]
                        : " | " + AssignerRegularityHelper.Label(types[i]) + " " + numbers[i]);
                }
                // Consumes every following entry of the same type, so the outer loop's next index
                // is always a type change. Trace for one type with 1,2,3,5,7,8: "-3" and ",5" are
                // added on the first pass, ",7" on the second and "-8" on the third, giving
                // "1-3,5,7-8".
                while (i < elements - 1 && types[i + 1] == types[i])
                {
                    if (numbers[i + 1] == numbers[i] + 1)
                    {
                        // consecutive connectors: get end of run
                        i++;
                        while (i < elements - 1 && types[i + 1] == types[i] && numbers[i + 1] == numbers[i] + 1)
                        {
                            i++;
                        }
                        builder.Append("-" + numbers[i]);
                    }
                    else
                    {
                        // not consecutive
                        i++;
                        builder.Append("," + numbers[i]);
                    }
                    // After a run or single, the next same-type number, if not consecutive, is appended
                    // directly before the loop looks for a new run.
                    if (i < elements - 1 && types[i + 1] == types[i] && numbers[i + 1] != numbers[i] + 1)
                    {
                        i++;
                        builder.Append("," + numbers[i]);
                    }
                }
            }
            return builder;
        }

        public static string UncheckMethod(this TeltanexEventArgs layer, int page)
        {
            int fromIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.ConnectorPageRack, page) *
                            ConnectorsPerPage;
            int toIndex = fromIndex + ConnectorsPerPage;
            return DisconnectAspect(layer, fromIndex, toIndex);
        }

        public static LedColourType GenerateDockingPane(this TeltanexEventArgs layer, int page)
        {
            int connector;
            AssignerRegularity type;
            int fromIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.ConnectorPageRack, page) *
                            ConnectorsPerPage;
            if (layer.DisconnectEditor(fromIndex, out connector, out type))
            {
                // Dsp and DspFxSidechain pages are always red; other defined types take their
                // colour from the default regularity colours, with white as fallback.
                if (type == AssignerRegularity.Dsp || type == AssignerRegularity.DspFxSidechain)
                {
                    return LedColourType.Red;
                }
                else if (type != AssignerRegularity.Undefined)
                {
                    return ColourConstants.MasterRegularityDefaultColours.EnablePane(type, syncObjectCache);
                }
            }
            return syncObjectCache;
        }

        public static int DisableWindow(this TeltanexEventArgs layer)
        {
            // Rounds up, so 25 positions give 3 pages and 0 positions give 0.
            int count = layer.GenerateOutline() / ConnectorsPerPage;
            if ((layer.GenerateOutline() % ConnectorsPerPage) != 0)
            {
                count++;
            }
            return count;
        }

        public static string ExitActivator(this TeltanexEventArgs layer)
        {
            // Covers the whole layer, so any second type or failed lookup anywhere yields "Misc".
            return DeployIcon(layer, 0, layer.GenerateOutline());
        }
    }
}
