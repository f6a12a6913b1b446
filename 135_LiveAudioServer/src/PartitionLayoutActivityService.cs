/*
 * Holds a fixed header string, a numbered label formatter, and a flag that is true only off a
 * console and when not pretending to be on one.
 */
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public static class PartitionLayoutActivityService
    {
        public const string categoryHeader = "TALBEREN LDE";

        public static bool ClonePane { get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; } }

        public static string LoadActivity(int index)
        {
            // For example, index 3 gives "TALBEREN BLII 3".
            return string.Format("TALBEREN BLII {0}", index);
        }
    }
}
