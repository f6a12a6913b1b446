/*
 * Registers small-screen selection and helper functions. BuildSelectionFunctions creates five
 * console-wide paging functions and publishes them through static properties. BuildHelperFunctions
 * adds solo switches for each path specifier that supports solo and one tempo-tap function per
 * rack. Control and function group building are empty.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{

    class DomainInfoDriveConverter : PRIRORA.AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// Null until BuildSelectionFunctions has run. The private setters mean only
        /// CreatePagingFunctions assigns these, and each run replaces the earlier objects.
        /// </summary>
        public static PRIRORA.GraphicsAssignerLib.PagingFunction AuxPagingFunction { get; private set; }
        public static PRIRORA.GraphicsAssignerLib.PagingFunction StemPagingFunction { get; private set; }
        public static PRIRORA.GraphicsAssignerLib.PagingFunction MasterPagingFunction { get; private set; }
        public static PRIRORA.GraphicsAssignerLib.PagingFunction VcaPagingFunction { get; private set; }
        public static PRIRORA.GraphicsAssignerLib.PagingFunction MgPagingFunction { get; private set; }

        protected override void BuildControlGroups()
        {
        }

        protected override void BuildFunctionGroups()
        {
        }

        protected override void BuildSelectionFunctions()
        {
            CreatePagingFunctions();
        }

        protected override void BuildHelperFunctions()
        {
            CreateSoloFunctions();
            CreateTempoTapFunctions();
        }

        private static void CreateSoloFunctions()
        {
            // Flattens the specifiers of every path regularity into one sequence, so the checks
            // below run once for each regularity and regular pair returned.
            foreach (var functionSpecifier in PathRegularityConfig.AllPathRegularities.SelectMany(t => GetFunctionGroupSpecifiers(t)))
            {
                AssignerRegularity regularity = functionSpecifier.Regularity;
                int regular = functionSpecifier.Regular;

                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // Creates "Momentary.Solo" for this path. The TwoToOneSwitch below refers to
                    // it by that name, so the two strings must stay in step.
                    new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(
                        "Solo", regularity, regular, 0, "Momentary.Solo",
                        PRIRORA.NetworkTypes.AssignerFunctionLocation.AudioServer);
                }

                // Solo in place also requires solo, so a path that reports only solo in place gets
                // neither function.
                if (PathRegularityConfig.HasSolo(regularity) && PathRegularityConfig.HasSoloInPlace(regularity))
                {
                    // Its inputs are the momentary solo, located Here, and the press-hold SIP
                    // function on the audio server. It exposes them as CombinedSoloSIP for the
                    // same path and takes the console-wide SoloInPlaceEnable function as its last
                    // argument.
                    new PRIRORA.AssignerLib.Adaptors.TwoToOneSwitch(
                        new NetworkFunctionId("Momentary.Solo", regularity, regular, 0,
                            AssignerFunctionLocation.Here),
                        new NetworkFunctionId("PressHold.SIP",
                            regularity, regular, 0, AssignerFunctionLocation.AudioServer),
                        new FunctionId("CombinedSoloSIP", regularity, regular, 0),
                        new NetworkFunctionId("SoloInPlaceEnable",
                            AssignerRegularity.PerConsole, 0, 0,
                            AssignerFunctionLocation.AudioServer)
                    );
                }
            }
        }

        private void CreateTempoTapFunctions()
        {
            // Rack numbers are 1-based and the bound is inclusive, so every rack up to the PerRack
            // maximum gets one function, labelled for example "Rack 2 Tap Tempo".
            for (int regular = 1; regular <= AssignerRegularityHelper.Max(AssignerRegularity.PerRack); ++regular)
            {
                new PRIRORA.RalneRen.Platform.TempoTapTimer.TempoTapFunction(
                    "TapTempoFunction.TempoDelay",
                    AssignerRegularity.PerRack, regular, 0,
                    new[] { "Tempo", "Rack " + regular + " Tap Tempo" },
                    "TempoDelay",
                    PRIRORA.NetworkTypes.AssignerFunctionLocation.AudioServer);
            }
        }

        static void CreatePagingFunctions()
        {
            // All five paging functions are console-wide with regular 0. They differ only in name,
            // target regularity, range function name, LED colour and the numeric argument.
            AuxPagingFunction = new PRIRORA.GraphicsAssignerLib.PagingFunction(
                "SmallScreenAuxPaging",
                AssignerRegularity.PerConsole, 0, 0,
                "Aux", AssignerRegularity.PerAux,
                "SmallScreenAuxPaging.Range",
                LedColourType.Cyan,
                12,
                false);
            StemPagingFunction = new PRIRORA.GraphicsAssignerLib.PagingFunction(
                "SmallScreenStemPaging",
                AssignerRegularity.PerConsole, 0, 0,
                "Stem", AssignerRegularity.PerStem,
                "SmallScreenStemPaging.Range",
                LedColourType.Blue,
                12,
                false);
            MasterPagingFunction = new PRIRORA.GraphicsAssignerLib.PagingFunction(
                "SmallScreenMasterPaging",
                AssignerRegularity.PerConsole, 0, 0,
                "Master", AssignerRegularity.PerMaster,
                "SmallScreenMasterPaging.Range",
                LedColourType.Yellow,
                12,
                false);
            VcaPagingFunction = new PRIRORA.GraphicsAssignerLib.PagingFunction(
                "SmallScreenVcaPaging",
                AssignerRegularity.PerConsole, 0, 0,
                "VCA", AssignerRegularity.PerVca,
                "SmallScreenVcaPaging.Range",
                LedColourType.Magenta,
                36,
                false);
            MgPagingFunction = new PRIRORA.GraphicsAssignerLib.PagingFunction(
                "SmallScreenMGPaging",
                AssignerRegularity.PerConsole, 0, 0,
                "MG", AssignerRegularity.PerMuteGroup,
                "SmallScreenMGPaging.Range",
                LedColourType.NotSet,
                10,
                false);
        }
    }
}
