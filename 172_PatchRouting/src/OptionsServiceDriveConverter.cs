/*
 * Defines six integer constants with consecutive values from 0 through 5, grouped in one static
 * class.
 */
namespace PatchRouting
{
    internal static class OptionsServiceDriveConverter
    {
        public const int nameToken = 0;
        public const int reasonCount = 1;
        public const int syncObjectLength = 2;
        public const int activeKeywords = 3;
        public const int activeNames = 4;
        public const int colorEnabled = 5;
    }
}
