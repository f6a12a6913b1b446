/*
 * Processing block that holds one routing-gain section per destination bus of a path, grouped by
 * destination regularity, plus one all-sections gain assigner per regularity. The constructor
 * builds all of these from the feed descriptions and registers the block with the centre section's
 * dialog stream when one exists. Afterwards the section list, the fader-grouping list, the lock
 * call and the copy call all go through the same dictionary, looked up first by regularity and
 * then by regular.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.AssignerRegularity;


namespace AudioServer
{
    internal class FunctionSet : ProcessingBlock, ActionStream, XmlFileResolver, ProcessTree
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(
            "BusRoutingGroupMasterProcessingBlock",
            SourceLevels.Warning);

        /// <summary>
        /// Fixed order of regularities used for fader grouping; any with no regulars are dropped,
        /// so the list can hold fewer than four.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity>
            busRegularitiesForFaderGrouping = new[] {
                    Mix2,
                    Mix8,
                    InputPath,
                    AudioPath
                }.Where(regularity => regularity.NumRegulars() > 0)
                .ToArray();

        /// <summary>
        /// Total number of regulars across those regularities. Static initializers run in textual
        /// order, so the list above is already set when this reads it through the property.
        /// </summary>
        private static readonly int
            numRegularsForFaderGrouping =
                BusRegularitiesForFaderGrouping.SelectMany(regularity => regularity.AllRegulars()).Count();

        /// <summary>
        /// The same instance is handed to every section the constructor creates.
        /// </summary>
        private static readonly RealValueEventArgs initialGainValue = new RealValueEventArgs(0);


        public FunctionSet(AssignerRegularity regularity, int regular,
            Path parentPath, AutoSection autoSection, IEnumerable<TextFileSerializer> feeds)
            : base(regularity, regular, autoSection, 0, false, false)
        {
            this.parentPath = parentPath;

            sectionsByRegularity = new Dictionary<AssignerRegularity, Dictionary<int, FunctionToken>>();
            foreach (TextFileSerializer feed in feeds)
            {
                AssignerRegularity destRegularity = feed.DestMasterRegularity;
                // A feed without its own auto section falls back to this block's.
                AutoSection sectionAutoSection = feed.AutoSection != null ? feed.AutoSection.Value : AutoSection;
                // Regularities missing from the default colour table get Off, which FunctionToken
                // treats as leaving colours unchanged.
                LedColourType colour =
                    ((IReadOnlyDictionary<AssignerRegularity, LedColourType>)ColourConstants.MasterRegularityDefaultColours)
                    .TryGetValueOrDefault(destRegularity, LedColourType.Off);
                Dictionary<int, FunctionToken> sections = new Dictionary<int, FunctionToken>();
                RealValueEventArgs gainValue = initialGainValue;


                // One section per destination regular, keyed by the regular number.
                foreach (int destRegular in destRegularity.AllRegulars())
                {
                    sections.Add(destRegular,
                        new FunctionToken(regularity, regular, destRegularity, destRegular, this, gainValue,
                            sectionAutoSection, colour));
                }

                // Each feed also gets one all-sections gain assigner, named after its destination
                // regularity followed by AllRouteGain.
                StoreAssignerFunction(
                    new EditorDesigner(destRegularity + "AllRouteGain", regularity, regular, 0, destRegularity,
                        this, colour));
                // Dictionary.Add throws if two feeds share a destination regularity.
                sectionsByRegularity.Add(destRegularity, sections);
            }

            // Registration is skipped when no dialog stream is available at construction time.
            DialogStream dialogStream = TempestCentreSection.EarlyAccess.ToggleWindow;
            dialogStream?.SaveStream(this);
        }

        private readonly Dictionary<AssignerRegularity,
            Dictionary<int, FunctionToken>> sectionsByRegularity;

        private readonly Path parentPath;

        public static IReadOnlyList<AssignerRegularity> BusRegularitiesForFaderGrouping =>
            busRegularitiesForFaderGrouping;

        public static int NumRegularsForFaderGrouping
        {
            get { return numRegularsForFaderGrouping; }
        }

        public Path ParentPath => parentPath;

        /// <summary>
        /// Returns a new array of the sections for one destination regularity; an unknown
        /// regularity is logged as an error and gives an empty array.
        /// </summary>
        public MenuItemTree[] CloseCommand(AssignerRegularity regularity)
        {
            if (sectionsByRegularity.TryGetValue(regularity, out Dictionary<int, FunctionToken> sections))
            {
                FunctionToken[] result = sections.Values.ToArray();

                return result;
            }

            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "BusRoutingSectionsForBusType called for bus type {0} but there aren\'t any.",
                regularity);
            return Array.Empty<MenuItemTree>();
        }

        /// <summary>
        /// Builds a list with one entry per regular of the fader-grouping regularities, in the same
        /// order, so its length equals NumRegularsForFaderGrouping and positions line up. If Mix2
        /// had 2 regulars, the first Mix8 entry would sit at index 2. A missing section adds null
        /// and logs an error; a regularity with no sections at all adds nulls without logging.
        /// </summary>
        IReadOnlyList<GenericFunction> ActionStream.UncheckDialog
        {
            get
            {
                List<GenericFunction> functions = new List<GenericFunction>(NumRegularsForFaderGrouping);
                foreach (AssignerRegularity regularity in BusRegularitiesForFaderGrouping)
                {
                    sectionsByRegularity.TryGetValue(regularity, out Dictionary<int, FunctionToken> sections);
                    foreach (int regular in regularity.AllRegulars())
                    {
                        if (sections != null)
                        {
                            sections.TryGetValue(regular, out FunctionToken section);
                            if (section != null)
                            {
                                functions.Add(section.GainFunction);
                            }
                            else
                            {
                                functions.Add(null);
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to find Section for {0} {1}",
                                    regularity, regular);
                            }
                        }
                        else { functions.Add(null); }
                    }
                }

                return functions;
            }
        }

        /// <summary>
        /// Passes the lock state to every section, and each one then re-evaluates its validity.
        /// </summary>
        public void FormatIcon(bool locked)
        {
            foreach (Dictionary<int, FunctionToken> sections in sectionsByRegularity.Values)
            {
                foreach (FunctionToken section in sections.Values) { section.FormatIcon(locked); }
            }
        }

        /// <summary>
        /// Copies the gain of one section onto another. Source and destination are looked up
        /// separately so each failure is logged with its own message, and the copy happens only
        /// when both are found.
        /// </summary>
        void XmlFileResolver.CleanDrive(AssignerRegularity sourceRegularity, int sourceRegular,
            AssignerRegularity destRegularity,
            int destRegular)
        {
            FunctionToken source = null;
            FunctionToken dest = null;
            if (!sectionsByRegularity.TryGetValue(sourceRegularity, out Dictionary<int, FunctionToken> sourceSections))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find source sections with regularity {0} within {1}", sourceRegularity,
                    ParentPath);
            }
            else
            {
                if (!sourceSections.TryGetValue(sourceRegular, out source))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "CopyBusFeed failed to find source section regularity {0} regular {1} within {2}",
                        sourceRegularity, sourceRegular, ParentPath);
                }
            }

            if (!sectionsByRegularity.TryGetValue(destRegularity, out Dictionary<int, FunctionToken> destSections))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find dest sections with regularity {0} within {1}", destRegularity,
                    ParentPath);
            }
            else
            {
                if (!destSections.TryGetValue(destRegular, out dest))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "CopyBusFeed failed to find dest section regularity {0} regular {1} within {2}",
                        destRegularity, destRegular, ParentPath);
                }
            }

            if (source != null && dest != null)
            {
                dest.QuoteAssistant(source);
            }
        }

        /// <summary>
        /// Describes one feed for the constructor: the destination regularity and an optional auto
        /// section, where null means the block's own is used.
        /// </summary>
        public class TextFileSerializer
        {
            private readonly AssignerRegularity destMasterRegularity;

            private readonly AutoSection? autoSection;

            public TextFileSerializer(AssignerRegularity destMasterRegularity,
                AutoSection? autoSection)
            {
                this.destMasterRegularity = destMasterRegularity;
                this.autoSection = autoSection;
            }

            public TextFileSerializer(ReferenceAttribute.ActivatorQueue source)
                : this(source.DestMasterRegularity, source.AutoSection)
            {
            }

            public AssignerRegularity DestMasterRegularity => destMasterRegularity;

            public AutoSection? AutoSection => autoSection;
        }
    }
}
