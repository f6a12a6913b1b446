/*
 * Holds fixed Dante device names and a console check: IsOffConsole is true only when the process
 * is neither on a console nor pretending to be on one.
 */
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public static class DanteDeviceNames
    {
        public const string LiveDanteExpansionName = "TALBEREN LDE";

        public static bool IsOffConsole
        {
            get
            {
                return ProcessUtil.IsOnAConsole == false && ProcessUtil.PretendOnAConsole == false;
            }
        }

        /// <summary>
        /// For example, number 2 gives "TALBEREN BLII 2".
        /// </summary>
        public static string GetBridgeName(int number)
        {
            return string.Format("TALBEREN BLII {0}", number);
        }
    }
}
