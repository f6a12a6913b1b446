/*
 * Sorts AssignerRegularity values into fixed sets and answers membership questions about them.
 * Static field initializers build literal base groups and the unions and differences of those
 * groups. The static constructor then runs NavigateCommand, which builds a second tier of sets:
 * some also pull in the values returned by GetSlaveRegularity, and some drop values for which
 * IsSlaveRegularity is true. Each public extension predicate is one HashSet Contains lookup, and
 * three properties hand out sets as sequences. C# runs every field initializer before the
 * constructor body, and the type initializer runs before first use, so all sets are filled before
 * any member answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.UIConfig
{
    public static class DirectoryProviderPaneSite
    {
        /// <summary>
        /// Holds only FirstErrorHash, the same content as idInstance and activeCancel.
        /// NavigateCommand adds it to nextQuery and then subtracts idInstance for captionCache. The
        /// lambdas below name their parameter childHandler as well, which hides this field inside
        /// them.
        /// </summary>
        static readonly HashSet<AssignerRegularity> childHandler = new HashSet<AssignerRegularity>() { AssignerRegularity.FirstErrorHash };
        /// <summary>
        /// Has exactly the members of userDataAvailable and containerInstance combined. It is the
        /// seed from which NavigateCommand builds nameDisposed, keywordsInitialized and nextQuery.
        /// </summary>
        static readonly HashSet<AssignerRegularity> sessionPosition = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptyDict, AssignerRegularity.EmptySet, AssignerRegularity.EmptySortedSet, AssignerRegularity.EmptyStack, AssignerRegularity.EmptyQueue, AssignerRegularity.EmptyDeque, AssignerRegularity.EmptyList, AssignerRegularity.EmptyArray, AssignerRegularity.SecondErrorHash, AssignerRegularity.LockError, AssignerRegularity.ThirdErrorHash };
        static readonly HashSet<AssignerRegularity> idInstance = new HashSet<AssignerRegularity>() { AssignerRegularity.FirstErrorHash };
        static readonly HashSet<AssignerRegularity> userDataAvailable = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptyDict, AssignerRegularity.EmptySet, AssignerRegularity.EmptySortedSet, AssignerRegularity.EmptyStack, AssignerRegularity.SecondErrorHash, AssignerRegularity.LockError };
        static readonly HashSet<AssignerRegularity> containerInstance = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptyQueue, AssignerRegularity.EmptyDeque, AssignerRegularity.EmptyList, AssignerRegularity.EmptyArray, AssignerRegularity.ThirdErrorHash };
        /// <summary>
        /// These four groups share one shape: each takes one value from userDataAvailable and one
        /// from containerInstance, each joined by a second value. For example, nameHandle pairs
        /// EmptyDict with EmptyDictKey and EmptyQueue with EmptyQueueKey.
        /// </summary>
        static readonly HashSet<AssignerRegularity> nameHandle = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptyDict, AssignerRegularity.EmptyDictKey, AssignerRegularity.EmptyQueue, AssignerRegularity.EmptyQueueKey };
        static readonly HashSet<AssignerRegularity> firstVersion = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptySet, AssignerRegularity.EmptySetValue, AssignerRegularity.EmptyDeque, AssignerRegularity.EmptyDequeValue };
        static readonly HashSet<AssignerRegularity> nameLength = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptySortedSet, AssignerRegularity.EmptySortedSetKey, AssignerRegularity.EmptyList, AssignerRegularity.EmptyListKey };
        static readonly HashSet<AssignerRegularity> namesList = new HashSet<AssignerRegularity>() { AssignerRegularity.EmptyStack, AssignerRegularity.EmptyStackItem, AssignerRegularity.EmptyArray, AssignerRegularity.EmptyArrayItem };
        /// <summary>
        /// These groups tie error values to others: SecondErrorHash with EmptyCounter,
        /// FirstErrorHash alone, ThirdErrorHash with EmptyGrammar, and LockError with AbortError.
        /// </summary>
        static readonly HashSet<AssignerRegularity> firstOptions = new HashSet<AssignerRegularity>() { AssignerRegularity.SecondErrorHash, AssignerRegularity.EmptyCounter };
        static readonly HashSet<AssignerRegularity> activeCancel = new HashSet<AssignerRegularity>() { AssignerRegularity.FirstErrorHash };
        static readonly HashSet<AssignerRegularity> idMap = new HashSet<AssignerRegularity>() { AssignerRegularity.ThirdErrorHash, AssignerRegularity.EmptyGrammar };
        static readonly HashSet<AssignerRegularity> dataMap = new HashSet<AssignerRegularity>() { AssignerRegularity.LockError, AssignerRegularity.AbortError };
        /// <summary>
        /// Initializers run in textual order, so each composite set must come after the sets it
        /// concatenates. HashSet drops the duplicates that overlapping inputs bring.
        /// previousUserData is a subset of lastCategory, and syncObjectCount adds firstVersion to
        /// previousUserData.
        /// </summary>
        static readonly HashSet<AssignerRegularity> lastCategory = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstOptions));
        static readonly HashSet<AssignerRegularity> previousUserData = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength));
        static readonly HashSet<AssignerRegularity> syncObjectCount = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstVersion));
        
        /// <summary>
        /// Takes every group except dataMap and leaves out members for which IsSlaveRegularity is
        /// true. activeOptions below is the same without activeCancel, so FirstErrorHash can appear
        /// here (when it is not a slave) but never in activeOptions.
        /// </summary>
        static readonly HashSet<AssignerRegularity> parentWindow =
            new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstVersion).Concat(namesList).Concat(firstOptions).Concat(idMap)
            .Concat(activeCancel).Where(childHandler => !childHandler.IsSlaveRegularity()));

        static readonly HashSet<AssignerRegularity> activeOptions = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstVersion).Concat(namesList).Concat(firstOptions).Concat(idMap)
            .Where(childHandler => !childHandler.IsSlaveRegularity()));

        /// <summary>
        /// Has the same sources as filterInitialized in NavigateCommand, but applies no
        /// IsSlaveRegularity filter.
        /// </summary>
        static readonly HashSet<AssignerRegularity> handlerSet = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstVersion).Concat(namesList).Concat(activeCancel));

        /// <summary>
        /// reasonPosition, idInitialized and addressAvailable are separate copies of nameHandle,
        /// firstOptions and nameHandle, so their predicates agree with TestMenuItem and
        /// SearchPartition.
        /// </summary>
        static readonly HashSet<AssignerRegularity> reasonPosition = new HashSet<AssignerRegularity>(nameHandle);

        static readonly HashSet<AssignerRegularity> idInitialized = new HashSet<AssignerRegularity>(firstOptions);

        static readonly HashSet<AssignerRegularity> addressAvailable = new HashSet<AssignerRegularity>(nameHandle);

        /// <summary>
        /// urlList, currentOptions and activeSession copy dataMap, and colorInstance copies
        /// firstVersion.
        /// </summary>
        static readonly HashSet<AssignerRegularity> urlList = new HashSet<AssignerRegularity>(dataMap);
        static readonly HashSet<AssignerRegularity> colorInstance = new HashSet<AssignerRegularity>(firstVersion);
        static readonly HashSet<AssignerRegularity> currentOptions = new HashSet<AssignerRegularity>(dataMap);
        static readonly HashSet<AssignerRegularity> activeSession = new HashSet<AssignerRegularity>(dataMap);

        /// <summary>
        /// These fields are not readonly because NavigateCommand assigns them from the static
        /// constructor instead of in initializers.
        /// </summary>
        static HashSet<AssignerRegularity> nameDisposed;

        static HashSet<AssignerRegularity> keywordsInitialized;

        static HashSet<AssignerRegularity> nextQuery;

        static HashSet<AssignerRegularity> captionCache;

        static HashSet<AssignerRegularity> firstSession;

        static HashSet<AssignerRegularity> windowLength;

        static HashSet<AssignerRegularity> nextWrapper;

        static HashSet<AssignerRegularity> handlerDisposed;

        static HashSet<AssignerRegularity> fontDisposed;

        static HashSet<AssignerRegularity> valuesHeader;

        static HashSet<AssignerRegularity> parentQuery;

        static HashSet<AssignerRegularity> dataCache;

        static HashSet<AssignerRegularity> outputCount;

        static HashSet<AssignerRegularity> dataHandle;

        static HashSet<AssignerRegularity> generatorDisposed;

        static HashSet<AssignerRegularity> colorCount;

        static HashSet<AssignerRegularity> filterInitialized;

        static HashSet<AssignerRegularity> currentColor;

        static HashSet<AssignerRegularity> lockHeader;

        static HashSet<AssignerRegularity> addressCollection;

        static HashSet<AssignerRegularity> nextPath;

        static HashSet<AssignerRegularity> parentData;

        static HashSet<AssignerRegularity> nodeLength;

        static HashSet<AssignerRegularity> syncObjectDisposed;

        static HashSet<AssignerRegularity> nextNames;

        static DirectoryProviderPaneSite()
        {
            NavigateCommand();
        }

        /// <summary>
        /// Each statement reads fields set by earlier ones. nameDisposed feeds keywordsInitialized,
        /// which feeds nextQuery, then captionCache. parentQuery must exist before dataCache and
        /// generatorDisposed, generatorDisposed before colorCount, and nodeLength before the last
        /// two. Reading a field that is still null would make the HashSet constructor or LINQ throw
        /// ArgumentNullException.
        /// </summary>
        static void NavigateCommand()
        {
            // Maps each seed value through GetSlaveRegularity and drops results equal to Empty.
            // nameDisposed therefore holds the non-Empty mapped counterparts of sessionPosition.
            nameDisposed = new HashSet<AssignerRegularity>(sessionPosition.Select(childHandler => childHandler.GetSlaveRegularity()).Where(childHandler => childHandler != AssignerRegularity.Empty));
            // Holds the seeds plus their counterparts and backs ViewIcon and IncreaseServer.
            keywordsInitialized = new HashSet<AssignerRegularity>(sessionPosition.Concat(nameDisposed));
            // Here childHandler is the static field, so this adds FirstErrorHash. nextQuery backs
            // RegisterContext and DeleteRegistry.
            nextQuery = new HashSet<AssignerRegularity>(keywordsInitialized.Concat(childHandler));

            // Subtracting idInstance removes FirstErrorHash again, whether it came from the field
            // or from a mapped counterpart.
            captionCache = new HashSet<AssignerRegularity>(nextQuery.Except(idInstance));
            // These mapped values are kept without an Empty filter. firstSession is
            // userDataAvailable plus each member's GetSlaveRegularity result, and windowLength
            // does the same for containerInstance.
            firstSession = new HashSet<AssignerRegularity>(userDataAvailable.Concat(userDataAvailable.Select(childHandler => childHandler.GetSlaveRegularity())));
            windowLength = new HashSet<AssignerRegularity>(containerInstance.Concat(containerInstance.Select(childHandler => childHandler.GetSlaveRegularity())));
            // nextWrapper, fontDisposed and valuesHeader each get firstSession plus idMap
            // (ThirdErrorHash, EmptyGrammar) as separate instances. handlerDisposed gets
            // firstSession alone.
            nextWrapper = new HashSet<AssignerRegularity>(firstSession.Concat(idMap));
            handlerDisposed = new HashSet<AssignerRegularity>(firstSession);
            fontDisposed = new HashSet<AssignerRegularity>(firstSession.Concat(idMap));
            valuesHeader = new HashSet<AssignerRegularity>(firstSession.Concat(idMap));
            dataHandle = new HashSet<AssignerRegularity>(captionCache);
            // Example: EmptyDict is in captionCache but is removed here through reasonPosition,
            // and SecondErrorHash through idInitialized, while EmptySet stays. dataCache and
            // generatorDisposed then both equal parentQuery plus nameHandle, which puts EmptyDict
            // back and adds EmptyDictKey but not SecondErrorHash. colorCount adds firstOptions, so
            // SecondErrorHash returns along with EmptyCounter.
            parentQuery = new HashSet<AssignerRegularity>(captionCache.Except(reasonPosition).Except(idInitialized));
            dataCache = new HashSet<AssignerRegularity>(parentQuery.Concat(reasonPosition));
            outputCount = new HashSet<AssignerRegularity>(reasonPosition);
            generatorDisposed = new HashSet<AssignerRegularity>(reasonPosition.Concat(parentQuery));
            colorCount = new HashSet<AssignerRegularity>(generatorDisposed.Concat(idInitialized));
            // Removes LockError and AbortError from captionCache and adds activeCancel, so
            // FirstErrorHash, which captionCache lacks, is present here.
            currentColor = new HashSet<AssignerRegularity>(captionCache.Except(new[] { AssignerRegularity.LockError, AssignerRegularity.AbortError }).Concat(activeCancel));
            // previousUserData lies inside lastCategory, so this is nameHandle, nameLength,
            // firstOptions and firstVersion combined.
            lockHeader = new HashSet<AssignerRegularity>(lastCategory.Union(previousUserData).Union(syncObjectCount));
            // addressCollection is nameHandle plus firstOptions, nextPath copies dataMap, and
            // parentData copies captionCache.
            addressCollection = new HashSet<AssignerRegularity>(addressAvailable.Concat(idInitialized));
            nextPath = new HashSet<AssignerRegularity>(dataMap);
            parentData = new HashSet<AssignerRegularity>(captionCache);
            
            // Uses the same sources as handlerSet, but drops values for which IsSlaveRegularity is
            // true.
            filterInitialized = new HashSet<AssignerRegularity>(nameHandle.Concat(nameLength).Concat(firstVersion).Concat(namesList).Concat(activeCancel)
                .Where(childHandler => !childHandler.IsSlaveRegularity()));
            // Holds the non-slave members of firstVersion, nameLength and namesList, and backs
            // PrintFile and ConnectAddin.
            nodeLength = new HashSet<AssignerRegularity>(firstVersion.Concat(nameLength).Concat(namesList).Where(childHandler => !childHandler.IsSlaveRegularity()));
            // Except removes every namesList member. syncObjectDisposed and nextNames therefore
            // both end up as the non-slave members of firstVersion and nameLength: EmptyStack is
            // gone, and EmptySet stays if it is not a slave.
            syncObjectDisposed = new HashSet<AssignerRegularity>(nodeLength.Except(namesList));
            nextNames = new HashSet<AssignerRegularity>(nodeLength.Except(namesList));
        }
        
        /// <summary>
        /// Each of these properties returns the set instance itself typed as a sequence, so
        /// enumeration follows HashSet order, which insertion does not fix.
        /// </summary>
        public static IEnumerable<AssignerRegularity> RegisterContext
        {
            get { return nextQuery; }
        }

        public static IEnumerable<AssignerRegularity> ViewIcon
        {
            get { return keywordsInitialized; }
        }

        public static IEnumerable<AssignerRegularity> PrintFile
        {
            get { return nodeLength; }
        }

        /// <summary>
        /// Reads keywordsInitialized through ViewIcon. Enumerable.Contains hands off to the set's
        /// own Contains, so this is still a hash lookup.
        /// </summary>
        public static bool IncreaseServer(this AssignerRegularity childHandler)
        {
            return ViewIcon.Contains(childHandler);
        }

        /// <summary>
        /// True for every seed and mapped counterpart except FirstErrorHash. DeleteRegistry below
        /// differs only by also accepting FirstErrorHash.
        /// </summary>
        public static bool CloseMethod(this AssignerRegularity childHandler)
        {
            return captionCache.Contains(childHandler);
        }

        public static bool DeleteRegistry(this AssignerRegularity childHandler)
        {
            return nextQuery.Contains(childHandler);
        }

        /// <summary>
        /// AddDomain, RebuildServer and NavigateCondition test copies of nameHandle, so each gives
        /// the same answer as TestMenuItem.
        /// </summary>
        public static bool AddDomain(this AssignerRegularity childHandler)
        {
            return reasonPosition.Contains(childHandler);
        }

        public static bool AttachSelection(this AssignerRegularity childHandler)
        {
            return idInitialized.Contains(childHandler);
        }

        public static bool RebuildServer(this AssignerRegularity childHandler)
        {
            return addressAvailable.Contains(childHandler);
        }

        /// <summary>
        /// ToggleAssistant, UncheckDisk, RemoveNetwork, DeleteMemory and EnableOutline all test
        /// dataMap contents and are true for exactly LockError and AbortError.
        /// </summary>
        public static bool ToggleAssistant(this AssignerRegularity childHandler)
        {
            return urlList.Contains(childHandler);
        }

        public static bool ReplacePlugin(this AssignerRegularity childHandler)
        {
            return addressCollection.Contains(childHandler);
        }

        public static bool UncheckDisk(this AssignerRegularity childHandler)
        {
            return nextPath.Contains(childHandler);
        }

        /// <summary>
        /// Gives the same result as CloseMethod and DisableStub, since parentData and dataHandle
        /// copy captionCache.
        /// </summary>
        public static bool RemoveFile(this AssignerRegularity childHandler)
        {
            return parentData.Contains(childHandler);
        }

        /// <summary>
        /// FreeDrive, SplitImage and ResolvePlugin test equal sets, firstSession plus idMap.
        /// CloneTextFile tests firstSession alone.
        /// </summary>
        public static bool FreeDrive(this AssignerRegularity childHandler)
        {
            return nextWrapper.Contains(childHandler);
        }

        public static bool CloneTextFile(this AssignerRegularity childHandler)
        {
            return handlerDisposed.Contains(childHandler);
        }

        public static bool SplitImage(this AssignerRegularity childHandler)
        {
            return fontDisposed.Contains(childHandler);
        }

        public static bool ResolvePlugin(this AssignerRegularity childHandler)
        {
            return valuesHeader.Contains(childHandler);
        }

        public static bool DisableStub(this AssignerRegularity childHandler)
        {
            return dataHandle.Contains(childHandler);
        }

        /// <summary>
        /// True for captionCache members outside nameHandle and firstOptions. SplitDevice and
        /// UpdateMethod also accept nameHandle, and UncheckBuilder additionally accepts
        /// firstOptions.
        /// </summary>
        public static bool DisconnectConnection(this AssignerRegularity childHandler)
        {
            return parentQuery.Contains(childHandler);
        }

        public static bool SplitDevice(this AssignerRegularity childHandler)
        {
            return dataCache.Contains(childHandler);
        }

        public static bool NavigateCondition(this AssignerRegularity childHandler)
        {
            return outputCount.Contains(childHandler);
        }

        public static bool UpdateMethod(this AssignerRegularity childHandler)
        {
            return generatorDisposed.Contains(childHandler);
        }

        public static bool UncheckBuilder(this AssignerRegularity childHandler)
        {
            return colorCount.Contains(childHandler);
        }

        /// <summary>
        /// Uses the filtered twin of FreeRegistry's set, so the two differ only on values for which
        /// IsSlaveRegularity is true.
        /// </summary>
        public static bool DeleteAction(this AssignerRegularity childHandler)
        {
            return filterInitialized.Contains(childHandler);
        }

        /// <summary>
        /// Unlike CloseMethod, this is true for FirstErrorHash and false for LockError and
        /// AbortError.
        /// </summary>
        public static bool RemoveDatabase(this AssignerRegularity childHandler)
        {
            return currentColor.Contains(childHandler);
        }

        public static bool FreeRegistry(this AssignerRegularity childHandler)
        {
            return handlerSet.Contains(childHandler);
        }

        /// <summary>
        /// Gives the same answer as CloneDirectory, since colorInstance copies firstVersion.
        /// </summary>
        public static bool ReduceMemory(this AssignerRegularity childHandler)
        {
            return colorInstance.Contains(childHandler);
        }

        /// <summary>
        /// A direct comparison: unlike EnableOutline, it is false for AbortError.
        /// </summary>
        public static bool ProcessOutline(this AssignerRegularity childHandler)
        {
            return childHandler == AssignerRegularity.LockError;
        }

        public static bool RemoveNetwork(this AssignerRegularity childHandler)
        {
            return currentOptions.Contains(childHandler);
        }

        public static bool DeleteMemory(this AssignerRegularity childHandler)
        {
            return activeSession.Contains(childHandler);
        }

        /// <summary>
        /// Equivalent to TestMethod or CloneDirectory being true.
        /// </summary>
        public static bool ClearPane(this AssignerRegularity childHandler)
        {
            return lockHeader.Contains(childHandler);
        }

        /// <summary>
        /// The predicates from here through EnableOutline test the literal base groups directly.
        /// </summary>
        public static bool TestMenuItem(this AssignerRegularity childHandler)
        {
            return nameHandle.Contains(childHandler);
        }

        public static bool CloneDirectory(this AssignerRegularity childHandler)
        {
            return firstVersion.Contains(childHandler);
        }

        public static bool CleanPath(this AssignerRegularity childHandler)
        {
            return nameLength.Contains(childHandler);
        }

        public static bool CopyDatabase(this AssignerRegularity childHandler)
        {
            return namesList.Contains(childHandler);
        }

        public static bool SearchPartition(this AssignerRegularity childHandler)
        {
            return firstOptions.Contains(childHandler);
        }

        public static bool ResolveOptions(this AssignerRegularity childHandler)
        {
            return activeCancel.Contains(childHandler);
        }

        public static bool PublishDatabase(this AssignerRegularity childHandler)
        {
            return idMap.Contains(childHandler);
        }

        public static bool EnableOutline(this AssignerRegularity childHandler)
        {
            return dataMap.Contains(childHandler);
        }

        /// <summary>
        /// TestMethod includes firstOptions; ConnectPath covers only nameHandle and nameLength.
        /// </summary>
        public static bool TestMethod(this AssignerRegularity childHandler)
        {
            return lastCategory.Contains(childHandler);
        }

        public static bool ConnectPath(this AssignerRegularity childHandler)
        {
            return previousUserData.Contains(childHandler);
        }

        public static bool EditAssembly(this AssignerRegularity childHandler)
        {
            return syncObjectCount.Contains(childHandler);
        }

        /// <summary>
        /// FreeDirectory and EnableConnection agree except on FirstErrorHash, which only
        /// FreeDirectory can accept.
        /// </summary>
        public static bool FreeDirectory(this AssignerRegularity childHandler)
        {
            return parentWindow.Contains(childHandler);
        }

        public static bool EnableConnection(this AssignerRegularity childHandler)
        {
            return activeOptions.Contains(childHandler);
        }

        public static bool ConnectAddin(this AssignerRegularity childHandler)
        {
            return nodeLength.Contains(childHandler);
        }

        /// <summary>
        /// FormatStore and AddActivator test sets built from the same expression, so they always
        /// agree.
        /// </summary>
        public static bool FormatStore(this AssignerRegularity childHandler)
        {
            return syncObjectDisposed.Contains(childHandler);
        }

        public static bool AddActivator(this AssignerRegularity childHandler)
        {
            return nextNames.Contains(childHandler);
        }
    }
}
