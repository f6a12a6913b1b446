/*
 * PathPairHelper decides which of two paths feeds the other, using known link memberships first
 * and then regularity rules. FxSlotRackElementFunctions creates, for each regular of the
 * SendExtWireless regularity, a text function showing its rack element number.
 * FxSlotSelectFunction passes any path value it receives on to its displays.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
	public static class PathPairHelper
	{
		/// <summary>
		/// The argument order matters: OrderPaths calls this both ways round to decide which path
		/// comes first.
		/// </summary>
		public static bool CanFeed(AssignerRegularity source, AssignerRegularity destination)
        {
            return PRIRORA.UIConfig.ImageEditorStubLoader.ViewActivator(source, destination) || (PRIRORA.UIConfig.ImageEditorStubLoader.CopyDockingPane(destination) && PRIRORA.UIConfig.ImageEditorStubLoader.HideServer(source));
        }

		/// <summary>
		/// With a null link both outputs are null. Otherwise the checks run in this order:
		/// membership of the path in UnregisterEditor puts it first, membership in InsertPane puts
		/// the link's JoinAspect path first, and only then does CanFeed decide.
		/// </summary>
		public static void OrderPaths(MemoryDictionaryRegistryTree link, RegularAndRegularity path, out RegularAndRegularity first, out RegularAndRegularity second)
        {
            first = null;
            second = null;

            if (link == null)
            {
                return;
            }

            RegularAndRegularity regularAndRegularity = new RegularAndRegularity(link.JoinAspect.Regularity, link.JoinAspect.Regular);
            RegularAndRegularity regularAndRegularity2 = new RegularAndRegularity(path.Regularity, path.Regular);

            // Membership in the link's collections is checked before CanFeed, so it wins even when
            // CanFeed would give the other order.
            if (link.UnregisterEditor.ContainsValue(regularAndRegularity2))
            {
                first = regularAndRegularity2;
                second = regularAndRegularity;
                return;
            }

            if (link.InsertPane.ContainsValue(regularAndRegularity2))
            {
                first = regularAndRegularity;
                second = regularAndRegularity2;
                return;
            }

            if (CanFeed(regularAndRegularity2.Regularity, regularAndRegularity.Regularity))
            {
                first = regularAndRegularity2;
                second = regularAndRegularity;
                return;
            }

            // When neither direction can feed, both outputs stay null, and callers must handle
            // that.
            if (CanFeed(regularAndRegularity.Regularity, regularAndRegularity2.Regularity))
            {
                first = regularAndRegularity;
                second = regularAndRegularity2;
            }
        }
	}

    public class FxSlotRackElementFunctions
    {
        public FxSlotRackElementFunctions()
        {
            created = true;

            CreateRackElementFunctions("FXSlots");
        }

        private void CreateRackElementFunctions(string prefix)
        {
            // Each regular is mapped to its rack element, and the number is shown with two digits,
            // so element 3 shows "03".
            foreach (int display in AssignerRegularityHelper.AllRegulars(slotRegularity))
            {
                int rack;
                int value;

                EffectsRackMap.GetRackAndRackElement(display, out rack, out value);
                new StringDisplayAssignerFunction(prefix + ".RackElement", slotRegularity, display, 0, new TextValueEventArgs(string.Format("{0:00}", value)), null);
            }
        }

        private static readonly AssignerRegularity slotRegularity = AssignerRegularity.SendExtWireless;

        private static bool created = false;

    }

    public class FxSlotSelectFunction : AssignerFunction
    {
        /// <summary>
        /// By default the function is built for AssignerRegularity.All with regular and element 0,
        /// and it is given the legend "Sel".
        /// </summary>
        public FxSlotSelectFunction(string name, AssignerRegularity regularity = AssignerRegularity.All, int regular = 0, int element = 0) : base(name, regularity, regular, element, DisplayAs.FxSlotText, defaultValue, InputValidity.BidirectionalOnly, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
        {
            base.AddLegend("Sel");
        }

        private static readonly RegularityRegularValueEventArgs defaultValue = new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0);

        /// <summary>
        /// Only path values are passed on, and unlike the master path function there is no
        /// duplicate check.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;

            if (regularityRegularValueEventArgs != null)
            {
                SendToDisplays(regularityRegularValueEventArgs);
            }
        }
    }
}
