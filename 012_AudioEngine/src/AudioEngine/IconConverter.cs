/*
 * Defines 52 integer constants numbered 0 to 51, with no gaps or repeats, grouped under the
 * numbered section comments. Nothing else is declared, so any table indexed by these values needs
 * 52 entries.
 */
namespace AudioEngine
{
    /// <summary>
    /// Holds constants only; there are no instances, fields or methods.
    /// </summary>
    class IconConverter
    {
        // STATE VARIABLES (for last state of actual audio)

        // 001: control state switches
        public const int lockCache = 0;
        /// <summary>
        /// Section 001 covers 0 through 7, which is eight entries.
        /// </summary>
        public const int lastLog = 1;
        public const int userDataMap = 2;
        public const int parentPath = 3;
        public const int currentTimer = 4;
        public const int pathAvailable = 5;
        public const int userDataHeader = 6;
        public const int previousName = 7;
        // 002: main state variables
        public const int managerSet = 8;
        /// <summary>
        /// Section 002 continues from 8 and runs through 17, which is ten entries.
        /// </summary>
        public const int queryCount = 9;
        public const int rootSession = 10;
        public const int firstVersion = 11;
        public const int previousSession = 12;
        public const int nextSyncObject = 13;
        public const int nextValues = 14;
        public const int handlerLength = 15;
        public const int messageInstance = 16;
        public const int lastSession = 17;
        // 003: gain/fader control variables
        public const int parentCaption = 18;
        /// <summary>
        /// Section 003 uses 18 through 21.
        /// </summary>
        public const int activeFont = 19;
        public const int outputEnabled = 20;
        public const int variableCache = 21;
        // 004: matrix mixer variables
        public const int windowCount = 22;
        /// <summary>
        /// Section 004 uses 22 through 25.
        /// </summary>
        public const int filterCollection = 23;
        public const int outputID = 24;
        public const int categoryEnabled = 25;
        // 005: A main, B main, C main and Speakers control variable addresses
        public const int windowCollection = 26;
        /// <summary>
        /// Section 005 uses 26 through 29, one value for each of the four controls in its comment.
        /// </summary>
        public const int previousNode = 27;
        public const int colorHandle = 28;
        public const int parentAddress = 29;
        // 006: Inputs/Outputs GUI /MADI control variables
        public const int childOutput = 30;
        // 007: Signal Channel Information
        public const int previousUri = 31;
        /// <summary>
        /// Section 006 holds the single value 30, and section 007 continues from 31 through 36.
        /// </summary>
        public const int generatorSet = 32;
        public const int syncObjectHandle = 33;
        public const int userDataAvailable = 34;
        public const int timerID = 35;
        public const int firstValues = 36;
        // 008: Signal Channel Information
        public const int sessionDisposed = 37;
        public const int nodeDisposed = 38;
        public const int idMap = 39;
        public const int optionsID = 40;
        public const int parentCancel = 41;
        public const int activeId = 42;
        public const int filterHeader = 43;
        public const int variableCount = 44;
        public const int lockHandle = 45;
        public const int versionMap = 46;
        public const int userDataHandle = 47;
        public const int logID = 48;
        public const int optionsToken = 49;
        public const int valuesInstance = 50;
        /// <summary>
        /// The highest value is 51. Any new constant should take 52 so the sequence stays unbroken.
        /// </summary>
        public const int valuesCollection = 51;
    }
}
