/*
 * Creates the tile screen saver's per-console functions. These are the stored screen saver time, a
 * partial hibernation time that follows it 30 seconds earlier, and the on/off switch that
 * TileScreenSaverManager reads. The call asserts first that tile screen saver support is enabled.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Hibernation;
using PRIRORA.RalneRen.InputMonitor;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}

namespace PRIRORA.RalneRen.ScreenSaver
{
    public static class TileScreenSaverFunctions
    {
        /// <summary>
        /// Worked values: the default is 20 min = 1200000 ms and the range is 60000 to 7200000 ms;
        /// the derived time is 30000 ms less, with a range of 0 to 7170000 ms.
        /// </summary>
        private const int ScreenSaverRelativeOffsetMs = -30000;
        private const int DefaultScreenSaverPartialHibernationTimeMs = 20 * 60 * 1000;
        private const int ScreenSaverTimeMinMs = 60000;
        private const int ScreenSaverTimeMaxMs = 120 * 60 * 1000;

        public static void MakeFunctions()
        {
            PriroraAssert.Assert(Options.Options.SupportsTileScreenSaver, "Creating TileScreenSaver time function when TileScreenSaver is not enabled");

            var screenSaverTimeFun = new InputTimeFunction("ScreenSaverTime", AssignerRegularity.PerConsole, 0, 0,
                new[] { "ScrT", "Scr Svr Time", "Screen Saver Time" }, FileStorageFileId.Unknown,
                new RealValueEventArgs(DefaultScreenSaverPartialHibernationTimeMs), ScreenSaverTimeMinMs, ScreenSaverTimeMaxMs);

            // Follows screenSaverTimeFun by its id; the max is set so that the largest screen
            // saver time plus the negative offset stays in range.
            new PageConverterDriveConverter("ScreenSaverPartialHibernationTime", AssignerRegularity.PerConsole, 0, 0,
                screenSaverTimeFun.GenericAssignerFunction.Id, new[] { "SPHT", "Scr Svr Par Hib Time", "Screen Saver Partial Hibernation Time" },
                DefaultScreenSaverPartialHibernationTimeMs, ScreenSaverRelativeOffsetMs, 0, ScreenSaverTimeMaxMs + ScreenSaverRelativeOffsetMs);

            new InputManagerEnabledFunction("TileScreenSaverEnabled", AssignerRegularity.PerConsole, 0, 0,
                new[] { "TScr", "TileScrSvr", "Tile Screen Saver Enabled" }, FileStorageFileId.Unknown);
        }
    }
}
