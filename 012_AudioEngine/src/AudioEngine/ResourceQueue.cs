/*
 * Holds engine-specific offsets into the Shared Memory between AudioEngine and Blacklight as
 * static read-only ints, filled once by the static constructor. The constructor first gives every
 * public offset the sentinel 16777215, then overwrites a subset according to
 * Options.Options.UsesLiveDsp or, failing that, UsesBroadcastDsp, and records the end of the
 * chosen map in valuesCollection. ExitBookmark checks an offset against that end, so any offset
 * the chosen map leaves at the sentinel tests as outside. Callers such as AddinEventArgs,
 * ToolboxResolver and CommandEventArgs add their own values to these bases.
 */
using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using DspIO;

namespace AudioEngine {
/// <summary>
/// Defines properties that represent memory locations inside the Shared Memory between AudioEngine and Blacklight.
/// The values are different depending on which engine is used.
/// </summary>
public class ResourceQueue {
		/// <summary>
		/// Sentinel for an offset the active map does not define; it is larger than either map's
		/// end (14336 or 29312), so ExitBookmark rejects it, and being const it has its value
		/// before the static constructor runs.
		/// </summary>
		private const int nextPropStore = 16777215;
		/// <summary>
		/// Exclusive upper bound for ExitBookmark, set as the last step of whichever branch runs;
		/// it is not given the sentinel, so if neither engine flag is set it keeps the default 0
		/// and no offset passes ExitBookmark.
		/// </summary>
		private static readonly int valuesCollection;

/// <summary>
/// Offsets are read-only after the static constructor, and each holds either a position in the
/// active map or the sentinel; syncObjectCache is 0 in both maps, and AddinEventArgs and
/// ToolboxResolver use it as the default input route in CheckProject.
/// </summary>
public static readonly int syncObjectCache;
public static readonly int activeManager;
public static readonly int wrapperDisposed;
public static readonly int firstName;
public static readonly int filterInitialized;
public static readonly int timerInstance;
public static readonly int firstKeywords;
public static readonly int outputLength;
public static readonly int handlerDisposed;
public static readonly int lastUri;
public static readonly int idHandle;
public static readonly int nextLock;
public static readonly int line;
public static readonly int syncObjectAvailable;
public static readonly int queryInstance;
public static readonly int userDataToken;
public static readonly int lastReason;
public static readonly int namesInstance;
public static readonly int lastWrapper;
public static readonly int querySet;
public static readonly int urlMap;
public static readonly int valuesID;
public static readonly int parentSyncObject;
public static readonly int sessionEnabled;
public static readonly int colorLength;
public static readonly int lockHeader;
public static readonly int syncObjectCollection;
public static readonly int idCollection;
public static readonly int keywordsMap;
public static readonly int filterAvailable;
public static readonly int managerToken;
public static readonly int propStoreCache;
public static readonly int messageMap;
public static readonly int containerCollection;
public static readonly int valuesCache;
public static readonly int sessionInitialized;
public static readonly int cancelToken;
public static readonly int activeNames;
public static readonly int wrapperPosition;
public static readonly int outputSet;
/// <summary>
/// ToolboxResolver copies this into its outputLength field and adds ExitDatabase to it in
/// RemoveProcess.
/// </summary>
public static readonly int captionInstance;
/// <summary>
/// childLine and keywordsPosition are the two bases AddinEventArgs.RemoveProcess picks between:
/// link 0 uses childLine, any other link keywordsPosition, and ExitDatabase is then added.
/// </summary>
public static readonly int childLine;
public static readonly int keywordsPosition;
public static readonly int firstSession;
public static readonly int variableDisposed;
public static readonly int syncObjectList;
public static readonly int keywordsSet;
public static readonly int currentName;
public static readonly int parentColor;
public static readonly int rootTimer;
public static readonly int keywordsID;
public static readonly int activeOutput;
public static readonly int previousKeywords;
public static readonly int pathID;
public static readonly int filterMap;
public static readonly int containerLength;
public static readonly int containerInstance;
public static readonly int childSession;
public static readonly int windowHandle;
public static readonly int @lock;
public static readonly int sessionHeader;
public static readonly int parentCategory;
public static readonly int variableInitialized;
public static readonly int categoryHeader;
public static readonly int addressInitialized;
public static readonly int nodeLength;
public static readonly int captionCount;
public static readonly int syncObjectToken;
public static readonly int urlList;
public static readonly int handlerCount;
public static readonly int rootSession;
public static readonly int parentLock;
public static readonly int dataDisposed;
public static readonly int colorCollection;
public static readonly int parentFilter;
public static readonly int nameLength;
public static readonly int outputEnabled;
public static readonly int managerInitialized;
public static readonly int currentColor;
public static readonly int activeFont;
public static readonly int namesID;
public static readonly int propStore;
public static readonly int handlerLength;
public static readonly int pathCollection;
public static readonly int currentLock;
public static readonly int urlInstance;
public static readonly int currentPath;
public static readonly int activeName;
public static readonly int parentQuery;
public static readonly int containerCache;
public static readonly int queryDisposed;
public static readonly int activeWindow;
public static readonly int messageInitialized;
public static readonly int userDataInitialized;
public static readonly int optionsList;
public static readonly int parentData;
public static readonly int logPosition;

/// <summary>
/// Static initializer creates different memory maps for Live and Broadcast.
/// </summary>
static ResourceQueue () {
// Filling every public field with the sentinel first matters because the default int is 0, which
// is a real offset (syncObjectCache); without this pass a field missing from the chosen map would
// alias offset 0 instead of failing ExitBookmark.
syncObjectCache = ResourceQueue.nextPropStore;
activeManager = ResourceQueue.nextPropStore;
wrapperDisposed = ResourceQueue.nextPropStore;
firstName = ResourceQueue.nextPropStore;
filterInitialized = ResourceQueue.nextPropStore;
timerInstance = ResourceQueue.nextPropStore;
firstKeywords = ResourceQueue.nextPropStore;
outputLength = ResourceQueue.nextPropStore;
handlerDisposed = ResourceQueue.nextPropStore;
lastUri = ResourceQueue.nextPropStore;
idHandle = ResourceQueue.nextPropStore;
nextLock = ResourceQueue.nextPropStore;
line = ResourceQueue.nextPropStore;
syncObjectAvailable = ResourceQueue.nextPropStore;
queryInstance = ResourceQueue.nextPropStore;
userDataToken = ResourceQueue.nextPropStore;
lastReason = ResourceQueue.nextPropStore;
namesInstance = ResourceQueue.nextPropStore;
lastWrapper = ResourceQueue.nextPropStore;
querySet = ResourceQueue.nextPropStore;
urlMap = ResourceQueue.nextPropStore;
valuesID = ResourceQueue.nextPropStore;
parentSyncObject = ResourceQueue.nextPropStore;
sessionEnabled = ResourceQueue.nextPropStore;
colorLength = ResourceQueue.nextPropStore;
lockHeader = ResourceQueue.nextPropStore;
syncObjectCollection = ResourceQueue.nextPropStore;
idCollection = ResourceQueue.nextPropStore;
keywordsMap = ResourceQueue.nextPropStore;
filterAvailable = ResourceQueue.nextPropStore;
managerToken = ResourceQueue.nextPropStore;
propStoreCache = ResourceQueue.nextPropStore;
messageMap = ResourceQueue.nextPropStore;
containerCollection = ResourceQueue.nextPropStore;
valuesCache = ResourceQueue.nextPropStore;
sessionInitialized = ResourceQueue.nextPropStore;
cancelToken = ResourceQueue.nextPropStore;
activeNames = ResourceQueue.nextPropStore;
wrapperPosition = ResourceQueue.nextPropStore;
outputSet = ResourceQueue.nextPropStore;
captionInstance = ResourceQueue.nextPropStore;
childLine = ResourceQueue.nextPropStore;
keywordsPosition = ResourceQueue.nextPropStore;
firstSession = ResourceQueue.nextPropStore;
variableDisposed = ResourceQueue.nextPropStore;
syncObjectList = ResourceQueue.nextPropStore;
keywordsSet = ResourceQueue.nextPropStore;
currentName = ResourceQueue.nextPropStore;
parentColor = ResourceQueue.nextPropStore;
rootTimer = ResourceQueue.nextPropStore;
keywordsID = ResourceQueue.nextPropStore;
activeOutput = ResourceQueue.nextPropStore;
previousKeywords = ResourceQueue.nextPropStore;
pathID = ResourceQueue.nextPropStore;
filterMap = ResourceQueue.nextPropStore;
containerLength = ResourceQueue.nextPropStore;
containerInstance = ResourceQueue.nextPropStore;
childSession = ResourceQueue.nextPropStore;
windowHandle = ResourceQueue.nextPropStore;
@lock = ResourceQueue.nextPropStore;
sessionHeader = ResourceQueue.nextPropStore;
parentCategory = ResourceQueue.nextPropStore;
variableInitialized = ResourceQueue.nextPropStore;
categoryHeader = ResourceQueue.nextPropStore;
addressInitialized = ResourceQueue.nextPropStore;
nodeLength = ResourceQueue.nextPropStore;
captionCount = ResourceQueue.nextPropStore;
syncObjectToken = ResourceQueue.nextPropStore;
urlList = ResourceQueue.nextPropStore;
handlerCount = ResourceQueue.nextPropStore;
rootSession = ResourceQueue.nextPropStore;
parentLock = ResourceQueue.nextPropStore;
dataDisposed = ResourceQueue.nextPropStore;
colorCollection = ResourceQueue.nextPropStore;
parentFilter = ResourceQueue.nextPropStore;
nameLength = ResourceQueue.nextPropStore;
outputEnabled = ResourceQueue.nextPropStore;
managerInitialized = ResourceQueue.nextPropStore;
currentColor = ResourceQueue.nextPropStore;
activeFont = ResourceQueue.nextPropStore;
namesID = ResourceQueue.nextPropStore;
propStore = ResourceQueue.nextPropStore;
handlerLength = ResourceQueue.nextPropStore;
pathCollection = ResourceQueue.nextPropStore;
currentLock = ResourceQueue.nextPropStore;
urlInstance = ResourceQueue.nextPropStore;
currentPath = ResourceQueue.nextPropStore;
activeName = ResourceQueue.nextPropStore;
parentQuery = ResourceQueue.nextPropStore;
containerCache = ResourceQueue.nextPropStore;
queryDisposed = ResourceQueue.nextPropStore;
activeWindow = ResourceQueue.nextPropStore;
messageInitialized = ResourceQueue.nextPropStore;
userDataInitialized = ResourceQueue.nextPropStore;
optionsList = ResourceQueue.nextPropStore;
parentData = ResourceQueue.nextPropStore;
logPosition = ResourceQueue.nextPropStore;
// The static constructor runs once, before the first access to any ResourceQueue member, so the
// engine flags are read only at that moment and changing them later remaps nothing; the live flag
// is tested first.
if (Options.Options.UsesLiveDsp) {
// In both maps the assignments run in ascending offset order and every offset is a multiple of 16,
// so the difference to the next line is the room before the next offset, e.g. activeManager 16 to
// firstName 112 gives 96.
syncObjectCache = 0;
activeManager = 16;
// The live map skips wrapperDisposed, which therefore stays at the sentinel; so do handlerLength
// through logPosition, which this branch never assigns.
firstName = 112;
// CommandEventArgs.GenerateDockingPane adds CheckMenuItem to filterInitialized when InsertSymbol
// is set, giving 128 + CheckMenuItem in this map and 16 + CheckMenuItem in the broadcast one.
filterInitialized = 128;
timerInstance = 2176;
firstKeywords = 4048;
outputLength = 4352;
handlerDisposed = 4864;
lastUri = 5088;
idHandle = 5312;
nextLock = 5536;
line = 5760;
syncObjectAvailable = 6080;
queryInstance = 6336;
userDataToken = 6640;
lastReason = 6896;
namesInstance = 7104;
lastWrapper = 7168;
querySet = 7632;
urlMap = 7696;
valuesID = 7760;
parentSyncObject = 7888;
sessionEnabled = 8016;
colorLength = 8048;
lockHeader = 8096;
syncObjectCollection = 8144;
idCollection = 8208;
keywordsMap = 8288;
filterAvailable = 8368;
managerToken = 8464;
propStoreCache = 8496;
messageMap = 8560;
containerCollection = 8688;
valuesCache = 8784;
sessionInitialized = 8816;
cancelToken = 8928;
activeNames = 8944;
wrapperPosition = 9024;
outputSet = 9104;
// ToolboxResolver.RemoveProcess returns 9168 + ExitDatabase under this map and 29184 +
// ExitDatabase under the broadcast map.
captionInstance = 9168;
// Worked example: under this map AddinEventArgs.RemoveProcess(0) yields 9280 + ExitDatabase and
// any other link 9376 + ExitDatabase; under the broadcast map the bases are 28224 and 28416.
childLine = 9280;
keywordsPosition = 9376;
firstSession = 9472;
variableDisposed = 9568;
syncObjectList = 9584;
keywordsSet = 9616;
currentName = 9632;
parentColor = 9696;
rootTimer = 9792;
keywordsID = 10560;
activeOutput = 10912;
previousKeywords = 10976;
pathID = 11040;
filterMap = 11104;
containerLength = 11168;
containerInstance = 11216;
childSession = 11248;
windowHandle = 11296;
@lock = 11328;
sessionHeader = 11360;
parentCategory = 11376;
variableInitialized = 11424;
categoryHeader = 11472;
addressInitialized = 11536;
nodeLength = 11600;
captionCount = 11616;
syncObjectToken = 11632;
urlList = 11712;
handlerCount = 11760;
rootSession = 11792;
parentLock = 11824;
dataDisposed = 11872;
colorCollection = 11920;
parentFilter = 12432;
nameLength = 12912;
outputEnabled = 13264;
managerInitialized = 13536;
currentColor = 13584;
activeFont = 13984;
namesID = 14304;
propStore = 14320;
// End of the live map, 16 past propStore at 14320, so offsets 0 through 14335 pass ExitBookmark.
valuesCollection = 14336;
// Returning here skips the broadcast branch, so if both flags are true the live map wins and no
// broadcast offset is mixed in.
return;
}
// The broadcast map leaves several fields at the sentinel, for example activeManager, firstName,
// idHandle, nextLock, cancelToken and rootTimer, while it defines offsets the live map lacks such
// as parentQuery and logPosition; if this flag is also false every public field keeps the
// sentinel.
if (Options.Options.UsesBroadcastDsp) {
syncObjectCache = 0;
filterInitialized = 16;
timerInstance = 4112;
firstKeywords = 8816;
queryInstance = 9088;
parentQuery = 10704;
line = 12304;
outputLength = 13104;
syncObjectAvailable = 14704;
handlerLength = 15104;
pathCollection = 15504;
currentLock = 15904;
urlInstance = 16304;
currentPath = 16704;
activeName = 17104;
containerCache = 17504;
queryDisposed = 17552;
userDataToken = 17584;
windowHandle = 18160;
namesID = 18224;
propStore = 18240;
@lock = 18256;
activeWindow = 18320;
parentSyncObject = 18416;
valuesID = 18592;
filterAvailable = 18768;
idCollection = 18896;
keywordsMap = 19008;
syncObjectCollection = 19120;
querySet = 19216;
urlMap = 19344;
managerToken = 19472;
optionsList = 19520;
keywordsID = 20288;
categoryHeader = 20864;
addressInitialized = 20960;
parentCategory = 21056;
variableInitialized = 21136;
colorLength = 21216;
lockHeader = 21280;
firstSession = 21344;
variableDisposed = 21568;
valuesCache = 21600;
messageMap = 21648;
containerCollection = 21792;
sessionInitialized = 21952;
wrapperDisposed = 22112;
lastReason = 22208;
childSession = 22608;
containerInstance = 22816;
activeNames = 22848;
wrapperPosition = 23008;
logPosition = 23168;
parentFilter = 23200;
nameLength = 23776;
outputEnabled = 24352;
activeOutput = 24816;
previousKeywords = 24928;
activeFont = 25040;
lastWrapper = 25616;
colorCollection = 26192;
propStoreCache = 26768;
managerInitialized = 26880;
outputSet = 26928;
pathID = 26992;
filterMap = 27152;
dataDisposed = 27312;
rootSession = 27344;
containerLength = 27376;
syncObjectList = 27424;
currentName = 27456;
urlList = 27504;
handlerCount = 27536;
namesInstance = 27568;
parentLock = 27632;
parentData = 27664;
syncObjectToken = 27712;
parentColor = 27728;
messageInitialized = 27824;
currentColor = 28016;
sessionHeader = 28208;
childLine = 28224;
keywordsPosition = 28416;
userDataInitialized = 28608;
captionInstance = 29184;
// End of the broadcast map, 128 past captionInstance at 29184, so offsets up to 29311 pass
// ExitBookmark.
valuesCollection = 29312;
}
}

/// <summary>
/// Tells whether an offset lies inside the mapped Shared Memory.
/// </summary>
public static bool ExitBookmark (int offset) {
// Example: under the live map 14320 passes and 14336 fails; the sentinel 16777215 fails under
// either map, and negative offsets always fail on the lower bound.
return offset >= 0 && offset < valuesCollection;
}
}
}
