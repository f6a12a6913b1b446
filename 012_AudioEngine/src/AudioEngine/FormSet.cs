/*
 * Defines a flat table of fifty integer constants, numbered 0 to 49 in declaration order, with one
 * value per name; FormSet has no fields, methods or state beyond these constants. Because they are
 * const, their values are copied into calling code when it compiles, so renumbering any entry
 * means rebuilding every user.
 */
using System;
using System.Reflection;
using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;
using CommandMap = System.Collections.Generic.Dictionary<PRIRORA.AudioEngineLib.RxMsgParameterHandle, System.Collections.Generic.List<System.Tuple<System.Reflection.MethodInfo, object>>>;
using Topic = System.ValueTuple<PRIRORA.AudioEngineLib.RxMsgParameterHandle, PRIRORA.AudioEngineLib.ISendsToConnections>;
using static PRIRORA.AudioEngineLib.SUtils;

namespace AudioEngine
{
    class FormSet
    {
        /// <summary>
        /// The first eight names match the fields of DockingPaneLayout in name and order, but
        /// nothing in either class ties one to the other.
        /// </summary>
        public const int parentUri = 0;
        public const int cancelAvailable = 1;
        public const int containerDisposed = 2;
        public const int sessionPosition = 3;
        public const int generatorInstance = 4;
        public const int valuesPosition = 5;
        public const int uriCache = 6;
        public const int queryHeader = 7;
        public const int userDataSet = 8;
        public const int outputList = 9;
        public const int wrapperPosition = 10;
        public const int logMap = 11;
        public const int childOutput = 12;
        public const int syncObjectMap = 13;
        public const int reasonInitialized = 14;
        public const int parentLog = 15;
        public const int childLock = 16;
        public const int fontInitialized = 17;
        public const int sessionCache = 18;
        public const int cancelLength = 19;
        public const int firstOptions = 20;
        public const int logHandle = 21;
        public const int generatorHandle = 22;
        public const int reasonID = 23;
        /// <summary>
        /// Values rise by exactly one with no gaps or repeats, so each number identifies exactly
        /// one name.
        /// </summary>
        public const int outputAvailable = 24;
        public const int currentWindow = 25;
        public const int generatorSet = 26;
        public const int versionID = 27;
        public const int uriID = 28;
        public const int outputInstance = 29;
        public const int firstFont = 30;
        public const int currentFilter = 31;
        public const int lastCancel = 32;
        public const int reasonCache = 33;
        public const int containerInstance = 34;
        public const int wrapperHandle = 35;
        public const int currentReason = 36;
        public const int firstVersion = 37;
        public const int nextFilter = 38;
        public const int userDataHandle = 39;
        public const int filterLength = 40;
        public const int childId = 41;
        public const int rootValues = 42;
        public const int colorCollection = 43;
        public const int messageList = 44;
        public const int queryHandle = 45;
        public const int fontPosition = 46;
        public const int nodeCount = 47;
        public const int outputHandle = 48;
        /// <summary>
        /// colorList is the last and largest value, 49, so a table indexed by these constants needs
        /// fifty slots.
        /// </summary>
        public const int colorList = 49;
    }
}
