/*
 * Defines twenty-five integer constants, numbered 0 through 24 in the order they are declared. The
 * class holds no state, and its public constructor does nothing.
 */
namespace AudioEngine
{
    internal class AspectHelper
    {
        /// <summary>
        /// The values are consecutive and unique. Inserting a constant in the middle means
        /// renumbering every later one to keep the sequence unbroken.
        /// </summary>
        public const int childHandler = 0;
        public const int sessionPosition = 1;
        public const int idInstance = 2;
        public const int userDataAvailable = 3;
        public const int containerInstance = 4;
        public const int nameHandle = 5;
        public const int firstVersion = 6;
        public const int nameLength = 7;
        public const int namesList = 8;
        public const int firstOptions = 9;
        public const int activeCancel = 10;
        public const int idMap = 11;
        public const int dataMap = 12;
        public const int lastCategory = 13;
        public const int previousUserData = 14;
        public const int syncObjectCount = 15;
        public const int parentWindow = 16;
        public const int activeOptions = 17;
        public const int handlerSet = 18;
        public const int reasonPosition = 19;
        public const int idInitialized = 20;
        public const int addressAvailable = 21;
        public const int urlList = 22;
        public const int colorInstance = 23;
        public const int currentOptions = 24;

        public AspectHelper()
        {
        }
    }
}
