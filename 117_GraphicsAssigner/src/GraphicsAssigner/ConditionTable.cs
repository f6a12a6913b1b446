/*
 * Holds one selected (regularity, regular) pair, checks it against a fixed set of supported
 * regularities, and publishes it to displays. The constructor can build one MenuResolver per
 * supported pair, and then selects the first supported regularity at its minimum regular. An
 * accepted selection can come from Input or from a direct AllocateDatabase call. Each one replaces
 * CloseEditor, is sent to displays, clears the streams of the old and new pairs' resolvers, and
 * tells every connected ViewProvider to dispose its view for the new pair.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    public class ConditionTable : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectFunction", true);
        /// <summary>
        /// Invalid with regular 0, used as CloseEditor until the constructor's first
        /// AllocateDatabase call replaces it.
        /// </summary>
        private static readonly RegularAndRegularity noSelection = new RegularAndRegularity(AssignerRegularity.Invalid, 0);
        private readonly AssignerRegularity[] supportedRegularities;
        /// <summary>
        /// Stays empty when no resolver name is given, so the ClearStream steps in AllocateDatabase
        /// then do nothing.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, MenuResolver> resolvers = new Dictionary<RegularAndRegularity, MenuResolver>();
        private readonly List<ViewProvider> viewProviders = new List<ViewProvider>();

        public ConditionTable([SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Will not fix.")] string name, AssignerRegularity regularity, int regular, int index, string[] legends, AssignerRegularity[] regularities, string resolverName = null)
            : base(name, regularity, regular, index, DisplayAs.ColourList, null, InputValidity.ValidWhenConnected, OutputValidity.ValidWhenConnected, DisplayUnits.Boolean, LedColourType.Invalid, true)
        {
            this.AddLegends(legends);
            supportedRegularities = regularities;
            CloseEditor = noSelection;
            if (!String.IsNullOrEmpty(resolverName))
            {
                // Resolvers are keyed by every regular of every supported regularity; a repeated
                // entry in regularities makes Dictionary.Add throw ArgumentException.
                foreach (AssignerRegularity supported in regularities)
                {
                    foreach (int supportedRegular in AssignerRegularityHelper.AllRegulars(supported))
                    {
                        resolvers.Add(new RegularAndRegularity(supported, supportedRegular), new MenuResolver(resolverName, supported, supportedRegular, 0, this));
                    }
                }
            }
            // regularities must hold at least one entry, because indexing an empty array throws.
            // This runs after CloseEditor is set, so the call has an old pair for its resolver
            // lookup.
            AllocateDatabase(regularities[0], AssignerRegularityHelper.Min(regularities[0]));
        }

        public RegularAndRegularity CloseEditor { get; private set; }

        /// <summary>
        /// Only RegularityRegularValueEventArgs are accepted and anything else is logged and
        /// dropped; accepted values go through the same checks as a direct AllocateDatabase call.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RegularityRegularValueEventArgs args = e as RegularityRegularValueEventArgs;
            if (args == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input() received unuspported value {0}.", e);
                return;
            }

            this.AllocateDatabase(args.Regularity, args.Regular);
        }

        public void ConnectClient(ViewProvider viewProvider)
        {
            viewProviders.Add(viewProvider);
        }

        public void AllocateDatabase(AssignerRegularity regularity, int regular)
        {
            // Invalid skips the supported-regularity test, so a deselection is only checked
            // against Invalid's own regular range below.
            if ((regularity != AssignerRegularity.Invalid) && !supportedRegularities.Contains(regularity))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regularity {0}.", regularity);
                return;
            }
            if ((regular < AssignerRegularityHelper.Min(regularity)) || (regular > AssignerRegularityHelper.Max(regularity)))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regular {0} for regularity {1}.", regular, regularity);
                return;
            }

            // CloseEditor is replaced before SendSelection because SendSelection reads the
            // property. The streams of both the old and the new pair's resolvers are then cleared,
            // and re-selecting the current pair clears that one resolver twice.
            RegularAndRegularity oldRegularAndReg = CloseEditor;
            RegularAndRegularity newRegularAndReg = new RegularAndRegularity(regularity, regular);
            CloseEditor = newRegularAndReg;

            this.SendSelection();

            MenuResolver oldChecking;
            if (resolvers.TryGetValue(oldRegularAndReg, out oldChecking))
            {
                oldChecking.ClearStream();
            }

            MenuResolver newChecking;
            if (resolvers.TryGetValue(newRegularAndReg, out newChecking))
            {
                newChecking.ClearStream();
            }

            // Views are disposed only for a real selection; moving to Invalid updates displays and
            // resolvers but leaves views alone.
            if (newRegularAndReg.Regularity != AssignerRegularity.Invalid)
            {
                foreach (ViewProvider viewSet in viewProviders)
                {
                    viewSet.DisposeView(newRegularAndReg.Regularity, newRegularAndReg.Regular);
                }
            }
        }

        private void SendSelection()
        {
            RegularAndRegularity regReg = CloseEditor;
            SendToDisplays(new RegularityRegularValueEventArgs(regReg.Regularity, regReg.Regular));
        }
    }
}
