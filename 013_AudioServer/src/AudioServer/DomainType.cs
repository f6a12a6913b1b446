namespace AudioServer
{
    using System.Collections.Generic;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Class to handle updating legends when a relevant display changes.
    /// </summary>
    internal class DomainType
    {
        /// <summary>
        /// List of assigner functions by Regularity.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, List<LegendEntry>> entries;

        /// <summary>
        /// The display number mapping.
        /// </summary>
        private static readonly PathNumMapViewer viewer;

        /// <summary>
        /// Initializes static members of the <see cref="DomainType"/> class.
        /// </summary>
        static DomainType()
        {
            // The static constructor subscribes once to the shared viewer for the life of the
            // process, and entries are never removed.
            entries = new Dictionary<AssignerRegularity, List<LegendEntry>>();
            viewer = PathNumMapViewer.TheViewer;
            viewer.MapChanged += OnMapChanged;
        }

        /// <summary>
        /// Register an AssignerFunction for legend updating.
        /// </summary>
        /// <param name="assigner">The assigner function.</param>
        /// <param name="legendPrefix">The prefix for the legend.</param>
        /// <param name="regularity">Regularity of numbering..</param>
        /// <param name="numberingRegular">For Path regularity, the path regular is used.</param>
        public static void CheckComponent(AssignerFunction assigner, string legendPrefix, AssignerRegularity regularity, int numberingRegular)
        {
            List<LegendEntry> assigners;

            if (!entries.TryGetValue(regularity, out assigners))
            {
                assigners = new List<LegendEntry>();
                entries.Add(regularity, assigners);
            }

            LegendEntry entry = new LegendEntry(assigner, legendPrefix, regularity, numberingRegular);
            assigners.Add(entry);
            // The legend is set at registration, because LastDisplayNum starts at int.MinValue and
            // any display number, including -1, differs from it.
            UpdateLegend(entry);
        }

        /// <summary>
        /// Change an assigner function's legend.
        /// </summary>
        /// <param name="value">The entry whose legend is updated.</param>
        private static void UpdateLegend(LegendEntry value)
        {
            int displayNumber = viewer.GetDisplayNumber(value.NumberingRegularity, value.NumberingRegular);

            // The legend is only replaced when the number has changed, so map events for other
            // paths of the same regularity cost no legend traffic.
            if (displayNumber != value.LastDisplayNum)
            {
                // -1 means the path has no display number and is shown as a dash, e.g. prefix "Ch"
                // gives "Ch-" rather than "Ch-1".
                string newLegend = value.LegendPrefix + (displayNumber == -1 ? "-" : displayNumber.ToString());

                value.AssignerFunction.ReplaceLegends(new string[] { newLegend }, replaceCurrentLegend: true);
                value.LastDisplayNum = displayNumber;
            }
        }

        /// <summary>
        /// Called when the display number map changes so that the correct legend can be identified, in the
        /// case of paths.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">For Path regularity, the regular.</param>
        private static void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            List<LegendEntry> values;
            // Every entry with the event's regularity is updated, whatever regular changed, and
            // UpdateLegend filters out the ones that did not change.
            if (entries.TryGetValue(e.Regularity, out values))
            {
                foreach (LegendEntry value in values)
                {
                    UpdateLegend(value);
                }
            }
        }

        /// <summary>
        /// An object for an AssignerFunction that have a display Number based legend.
        /// </summary>
        private class LegendEntry
        {
            /// <summary>
            /// The assigner function.
            /// </summary>
            private readonly AssignerFunction assignerFunction;

            /// <summary>
            /// The root of the legend.
            /// </summary>
            private readonly string legendPrefix;

            /// <summary>
            /// The regularity.
            /// </summary>
            private readonly AssignerRegularity numberingRegularity;

            /// <summary>
            /// The regular.
            /// </summary>
            private readonly int numberingRegular;

            /// <summary>
            /// The last display number.
            /// </summary>
            private int lastDisplayNum;

            /// <summary>
            /// Initializes a new instance of the <see cref="LegendEntry"/> class.
            /// </summary>
            /// <param name="assigner">The assigner function.</param>
            /// <param name="legendPrefix">The root of the legend.</param>
            /// <param name="regularity">The regularity.</param>
            /// <param name="numberingRegular">The regular.</param>
            public LegendEntry(AssignerFunction assigner, string legendPrefix, AssignerRegularity regularity, int numberingRegular)
            {
                this.assignerFunction = assigner;
                this.legendPrefix = legendPrefix;
                this.numberingRegularity = regularity;
                this.numberingRegular = numberingRegular;
                // Starting below any display number, including -1, means every path gets a legend
                // set at registration.
                this.LastDisplayNum = int.MinValue;
            }

            /// <summary>
            /// Gets the assigner function.
            /// </summary>
            public AssignerFunction AssignerFunction
            {
                get
                {
                    return this.assignerFunction;
                }
            }

            /// <summary>
            /// Gets the root of the legend.
            /// </summary>
            public string LegendPrefix
            {
                get
                {
                    return this.legendPrefix;
                }
            }

            /// <summary>
            /// Gets the regularity.
            /// </summary>
            public AssignerRegularity NumberingRegularity
            {
                get
                {
                    return this.numberingRegularity;
                }
            }

            /// <summary>
            /// Gets the regular.
            /// </summary>
            public int NumberingRegular
            {
                get
                {
                    return this.numberingRegular;
                }
            }

            /// <summary>
            /// Gets or sets the last display number.
            /// </summary>
            public int LastDisplayNum
            {
                get
                {
                    return this.lastDisplayNum;
                }

                set
                {
                    this.lastDisplayNum = value;
                }
            }
        }
    }
}
