/*
 * Six integer constants with consecutive values from 0 to 5, grouped in one static holder.
 */
namespace PatchRouting
{
    internal static class ActionSettingsDirectoryManager
    {
        public const int captionID = 0;
        public const int firstAddress = 1;
        public const int rootLog = 2;
        public const int namesMap = 3;
        public const int lastTimer = 4;
        public const int timerLength = 5;
    }
}
