/*
 * Creates the per-console hibernation settings when surface hibernation is supported: a partial
 * timeout, a full timeout and an on/off setting for hibernating on timeout. All times are in
 * milliseconds.
 */
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen.Hibernation
{
    public static class HibernationFunctions
    {   
        /// <summary>
        /// 10 * 60 * 1000 = 600000 ms, so partial hibernation defaults to 10 minutes, within a
        /// range of 1 to 120 minutes.
        /// </summary>
        private const int HibernationTilePartialDefaultTimeout = 10 * 60 * 1000;
        private const int HibernationTileDefaultMinimumTimeout = 1 * 60 * 1000;
        private const int HibernationTileDefaultMaximumTimeout = 120 * 60 * 1000;
        private const int HibernationTileScreenSaverMaximumTimeout = 30 * 60 * 1000;
        private const int HibernationTileScreenSaverMinimumTimeout = 5 * 60 * 1000;
        private const int HibernationTileScreenSaverMaximumTimeoutCrm = 240 * 60 * 1000;

        public static void MakeFunctions()
        {
            // Without support nothing is created, so the named functions do not exist.
            if (!Options.Options.SupportsSurfaceHibernation)
            {
                return;
            }

            var partialHibernationTime = new InputTimeFunction("PartialTileHibernationTime", AssignerRegularity.PerConsole, 0, 0, new[] {"Part", "Partial Hibernation"}, FileStorageFileId.Unknown,
                    new RealValueEventArgs(HibernationTilePartialDefaultTimeout), HibernationTileDefaultMinimumTimeout, HibernationTileDefaultMaximumTimeout);
            // Full hibernation defaults to 30 minutes (1800000 ms), with a minimum of 5 and a
            // maximum of 240 minutes; the 30-minute constant serves here only as the default.
            var hibernationTime = new InputTimeFunction("FullTileHibernationTime", AssignerRegularity.PerConsole, 0, 0, new[] {"Full", "Full Hibernation" },
                    FileStorageFileId.Unknown, new RealValueEventArgs(HibernationTileScreenSaverMaximumTimeout), HibernationTileScreenSaverMinimumTimeout, HibernationTileScreenSaverMaximumTimeoutCrm);
            var hibernationEnabled = new FunctionSettingsDriveConverter("HibernateScreensOnTimeout", AssignerRegularity.PerConsole, 0, 0, FileStorageFileId.Unknown);
        }
    }
}
