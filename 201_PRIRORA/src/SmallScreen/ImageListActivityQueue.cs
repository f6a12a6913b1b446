/*
 * Creates the small-screen helper and paging functions when the base builder's overrides run; the
 * control-group and function-group overrides add nothing. BuildSelectionFunctions makes five
 * paging functions and keeps each in a static property for other code to read.
 * BuildHelperFunctions first walks every path regularity's function group specifiers, adding solo
 * and solo-in-place inputs where the config allows them. It then adds one tap-tempo function per
 * rack. No object built here is kept in a local or field except the paging functions.
 */
using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.TempoTapTimer;
using PRIRORA.UIConfig;
using PRIRORA.GraphicsAssignerLib;

namespace SmallScreen
{
    internal class ImageListActivityQueue : GroupBuilder
    {
        /// <summary>
        /// These five properties have private setters and are assigned only in UnregisterAspect, so
        /// they hold their default until BuildSelectionFunctions has run, and each later run
        /// replaces all five with new instances.
        /// </summary>
        public static PagingFunction AuxPagingFunction { get; private set; }
        public static PagingFunction StemPagingFunction { get; private set; }
        public static PagingFunction MasterPagingFunction { get; private set; }
        public static PagingFunction VcaPagingFunction { get; private set; }
        public static PagingFunction MgPagingFunction { get; private set; }
    
        protected override void BuildControlGroups()
        {
            // Empty.
        }

        protected override void BuildFunctionGroups()
        {
            // Empty.
        }

        protected override void BuildSelectionFunctions()
        {
            // Paging functions are the only selection functions this builder makes.
            UnregisterAspect();
        }

        protected override void BuildHelperFunctions()
        {
            // Solo functions for every path are built before the rack tempo functions; neither
            // step reads anything the other creates.
            SortPath();
            DisableImage();
        }

        private static void SortPath()
        {
            // The two from clauses flatten each regularity's specifiers into one sequence, so a
            // regularity with no specifiers adds nothing; the query is lazy and runs once, in the
            // foreach below.
            var queryHeader = from assignerRegularity in PathRegularityConfig.AllPathRegularities
                from boardRegular in GetFunctionGroupSpecifiers(assignerRegularity)
                select boardRegular;

            foreach (var m in queryHeader)
            {
                var assignerRegularity = m.Regularity;
                var topHighGroup = m.Regular;

                // The latch's name "Momentary.Solo" must stay equal to the name of the Gazebo
                // input of the switch below, or the two will not refer to the same function.
                if (PathRegularityConfig.HasSolo(assignerRegularity))
                {
                    new LatchToMomentarySwitch(
                        "Solo",
                        assignerRegularity,
                        topHighGroup,
                        0,
                        "Momentary." + "Solo",
                        AssignerFunctionLocation.Instant,
                        true);
                }
                // This test implies the previous one, so whenever a combined switch is built, the
                // latch for the same regularity and group has already been built in this pass.
                if (PathRegularityConfig.HasSolo(assignerRegularity) && PathRegularityConfig.HasSoloInPlace(assignerRegularity))
                {
                    // The momentary solo is referenced at the Gazebo location, where the latch
                    // adaptor just above makes it (its Instant argument is where the latched Solo
                    // lives); the press-hold SIP and the board-wide SoloInPlaceEnable are the
                    // other inputs.
                    new TwoToOneSwitch(
                        new NetworkFunctionId("Momentary." + "Solo", assignerRegularity, topHighGroup, 0, AssignerFunctionLocation.Gazebo),
                        new NetworkFunctionId("PressHold." + "SIP", assignerRegularity, topHighGroup, 0, AssignerFunctionLocation.Instant),
                        new FunctionId("CombinedSolo" + "SIP", assignerRegularity, topHighGroup, 0),
                        new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Masterfuncs, 0, 0, AssignerFunctionLocation.Instant));
                }
            }
        }

        private void DisableImage()
        {
            // Rack numbers start at 1 and include the maximum, so a maximum of 3 gives racks 1, 2
            // and 3, and a maximum below 1 gives no tempo functions.
            for (var i = 1; i <= AssignerRegularityHelper.Max(AssignerRegularity.Racks); i++)
            {
                // For rack 2 the labels are "Tempo" and "Rack 2 Tap Tempo".
                var textBuffers = new[] { "Tempo", "Rack " + i + " Tap Tempo" };

                // Every rack's function has the same name and differs only by the index i passed
                // as the rack number.
                new TempoTapFunction("TapTempoFunction.TempoDelay", AssignerRegularity.Racks, i, 0, textBuffers, "TempoDelay", AssignerFunctionLocation.Instant);
            }
        }

        private static void UnregisterAspect()
        {
            // All five paging functions sit at BoardRegular with both indices 0 and differ in
            // name, label, the regularity they page, the range name, LED colour and the last
            // number.
            AuxPagingFunction = new PagingFunction(
                "SmallScreenAuxPaging",
                AssignerRegularity.BoardRegular,
                0,
                0,
                "Aux",
                AssignerRegularity.Aux,
                "SmallScreenAuxPaging.Range",
                LedColourType.Cyan,
                12);

            StemPagingFunction = new PagingFunction(
                "SmallScreenStemPaging",
                AssignerRegularity.BoardRegular,
                0,
                0,
                "Stem",
                AssignerRegularity.Stem,
                "SmallScreenStemPaging.Range",
                LedColourType.Blue,
                12);

            MasterPagingFunction = new PagingFunction(
                "SmallScreenMasterPaging",
                AssignerRegularity.BoardRegular,
                0,
                0,
                "Master",
                AssignerRegularity.Masters,
                "SmallScreenMasterPaging.Range",
                LedColourType.Yellow,
                12);

            // The last argument is 36 for VCAs, against 12 for aux, stem and master paging.
            VcaPagingFunction = new PagingFunction(
                "SmallScreenVcaPaging",
                AssignerRegularity.BoardRegular,
                0,
                0,
                "VCA",
                AssignerRegularity.Vcas,
                "SmallScreenVcaPaging.Range",
                LedColourType.Purple,
                36);

            // Monitor-group paging is the only one given LedColourType.Off, with 10 as its last
            // argument.
            MgPagingFunction = new PagingFunction(
                "SmallScreenMGPaging",
                AssignerRegularity.BoardRegular,
                0,
                0,
                "MG",
                AssignerRegularity.MonitorGroups,
                "SmallScreenMGPaging.Range",
                LedColourType.Off,
                10);
        }
    }
}
