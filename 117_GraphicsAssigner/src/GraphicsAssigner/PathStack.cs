/*
 * Builds, once at type initialization, a table that maps each AssignerRegularity key to the
 * regularities it may be paired with. Each pairing holds a ServerQueue built from a private
 * factory that returns a NetworkFunctionId. ConnectTreeNode hands out the stored array for a key,
 * and NavigateDirectory packs a regularity and an integer into one int. Pairings come in mirrored
 * couples: the factory for X to Y and the one for Y to X give the same function name and
 * regularity, and differ only in the order of their two integer arguments. Every factory passes
 * AssignerFunctionLocation.B.
 */
namespace GraphicsAssigner
{
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;

    /// <summary>
    /// Holds no instance state. The table and its queues are created when the type is first used,
    /// and nothing in this class replaces them afterwards.
    /// </summary>
    public static class PathStack
    {
        /// <summary>
        /// Keyed by the nine regularities A through I; J appears only as a target. Rows A and B
        /// list targets E, F, C, D, G, H and I, so A and B are never paired with each other or with
        /// themselves. Rows C and D list C and D twice each. In row C, the first C entry passes its
        /// arguments straight through and the second swaps them, so one row holds both sides of the
        /// self pair. The C and D entries of these two rows together carry both the stem and the
        /// dry stem functions. Each new ServerQueue is stored into its field through ?? as the
        /// array is built.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, BuilderContext[]> queryID = new Dictionary<AssignerRegularity, BuilderContext[]> { 
            { 
                AssignerRegularity.A, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.E, activeFont ?? (activeFont = new ServerQueue(ReplaceWindow))), new BuilderContext(AssignerRegularity.F, sessionCache ?? (sessionCache = new ServerQueue(RebuildView))), new BuilderContext(AssignerRegularity.C, uriHandle ?? (uriHandle = new ServerQueue(ReduceDomain))), new BuilderContext(AssignerRegularity.D, pathCache ?? (pathCache = new ServerQueue(RebuildVector))), new BuilderContext(AssignerRegularity.G, uriCache ?? (uriCache = new ServerQueue(IncreaseStore))), new BuilderContext(AssignerRegularity.H, previousHandler ?? (previousHandler = new ServerQueue(ExitBuilder))), 
                    new BuilderContext(AssignerRegularity.I, activePropStore ?? (activePropStore = new ServerQueue(ExtractGroup)))
                }
             }, 
            { 
                AssignerRegularity.B, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.E, session ?? (session = new ServerQueue(ConnectView))), new BuilderContext(AssignerRegularity.F, cancelList ?? (cancelList = new ServerQueue(ReduceTreeNode))), new BuilderContext(AssignerRegularity.C, syncObjectDisposed ?? (syncObjectDisposed = new ServerQueue(SearchClient))), new BuilderContext(AssignerRegularity.D, queryLength ?? (queryLength = new ServerQueue(DeployTreeNode))), new BuilderContext(AssignerRegularity.G, cancelCount ?? (cancelCount = new ServerQueue(EditFile))), new BuilderContext(AssignerRegularity.H, reasonEnabled ?? (reasonEnabled = new ServerQueue(HideView))), 
                    new BuilderContext(AssignerRegularity.I, propStoreSet ?? (propStoreSet = new ServerQueue(CleanCommand)))
                }
             }, 
            { 
                AssignerRegularity.E, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.G, parentFont ?? (parentFont = new ServerQueue(SplitProcess))), new BuilderContext(AssignerRegularity.H, namesDisposed ?? (namesDisposed = new ServerQueue(RegisterDisk))), new BuilderContext(AssignerRegularity.I, nameHandle ?? (nameHandle = new ServerQueue(JoinClient))), new BuilderContext(AssignerRegularity.A, propStoreLength ?? (propStoreLength = new ServerQueue(UpdateBookmark))), new BuilderContext(AssignerRegularity.B, firstHandler ?? (firstHandler = new ServerQueue(ResolveGroup))), new BuilderContext(AssignerRegularity.C, currentCaption ?? (currentCaption = new ServerQueue(ReplaceDevice))), 
                    new BuilderContext(AssignerRegularity.D, categoryLength ?? (categoryLength = new ServerQueue(DetachAssistant)))
                }
             }, 
            { 
                AssignerRegularity.F, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.G, dataEnabled ?? (dataEnabled = new ServerQueue(CleanAssistant))), new BuilderContext(AssignerRegularity.H, childSession ?? (childSession = new ServerQueue(UnregisterResource))), new BuilderContext(AssignerRegularity.I, syncObjectSet ?? (syncObjectSet = new ServerQueue(DetachTeltanex))), new BuilderContext(AssignerRegularity.A, lockMap ?? (lockMap = new ServerQueue(DisconnectPath))), new BuilderContext(AssignerRegularity.B, logToken ?? (logToken = new ServerQueue(ToggleToolbox))), new BuilderContext(AssignerRegularity.C, valuesInitialized ?? (valuesInitialized = new ServerQueue(ClearEmulator))), 
                    new BuilderContext(AssignerRegularity.D, reasonInstance ?? (reasonInstance = new ServerQueue(ViewPane)))
                }
             }, 
            { 
                AssignerRegularity.C, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.E, windowAvailable ?? (windowAvailable = new ServerQueue(DisposeStore))), new BuilderContext(AssignerRegularity.F, windowToken ?? (windowToken = new ServerQueue(ClearTeltanex))), new BuilderContext(AssignerRegularity.C, childManager ?? (childManager = new ServerQueue(PrintNode))), new BuilderContext(AssignerRegularity.D, wrapperInitialized ?? (wrapperInitialized = new ServerQueue(HideStub))), new BuilderContext(AssignerRegularity.G, timerHandle ?? (timerHandle = new ServerQueue(FreeQueue))), new BuilderContext(AssignerRegularity.H, queryEnabled ?? (queryEnabled = new ServerQueue(FindDisk))), new BuilderContext(AssignerRegularity.I, urlAvailable ?? (urlAvailable = new ServerQueue(ProcessAssembly))), new BuilderContext(AssignerRegularity.A, pathID ?? (pathID = new ServerQueue(ProcessAction))), new BuilderContext(AssignerRegularity.B, idHeader ?? (idHeader = new ServerQueue(GenerateAssistant))), new BuilderContext(AssignerRegularity.C, fontID ?? (fontID = new ServerQueue(PrintAspect))), 
                    new BuilderContext(AssignerRegularity.D, categoryEnabled ?? (categoryEnabled = new ServerQueue(CloneAction)))
                }
             }, 
            { 
                AssignerRegularity.D, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.E, idLength ?? (idLength = new ServerQueue(SearchConfig))), new BuilderContext(AssignerRegularity.F, previousWrapper ?? (previousWrapper = new ServerQueue(SplitMenu))), new BuilderContext(AssignerRegularity.C, urlEnabled ?? (urlEnabled = new ServerQueue(ExitSelection))), new BuilderContext(AssignerRegularity.D, reasonCount ?? (reasonCount = new ServerQueue(CleanConfig))), new BuilderContext(AssignerRegularity.G, messageToken ?? (messageToken = new ServerQueue(DeleteEmulator))), new BuilderContext(AssignerRegularity.H, currentNode ?? (currentNode = new ServerQueue(ConnectToolbar))), new BuilderContext(AssignerRegularity.I, rootNames ?? (rootNames = new ServerQueue(DisposeOutline))), new BuilderContext(AssignerRegularity.A, parentKeywords ?? (parentKeywords = new ServerQueue(SearchStream))), new BuilderContext(AssignerRegularity.B, lockCache ?? (lockCache = new ServerQueue(DisableWindow))), new BuilderContext(AssignerRegularity.C, activeNames ?? (activeNames = new ServerQueue(UncheckContext))), 
                    new BuilderContext(AssignerRegularity.D, fontCache ?? (fontCache = new ServerQueue(FormatBookmark)))
                }
             }, 
            { 
                AssignerRegularity.G, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.I, queryCount ?? (queryCount = new ServerQueue(ListActivity))), new BuilderContext(AssignerRegularity.A, managerID ?? (managerID = new ServerQueue(LoadActivator))), new BuilderContext(AssignerRegularity.B, nodeInitialized ?? (nodeInitialized = new ServerQueue(ClearIcon))), new BuilderContext(AssignerRegularity.E, pathHandle ?? (pathHandle = new ServerQueue(EnableDevice))), new BuilderContext(AssignerRegularity.F, idInstance ?? (idInstance = new ServerQueue(ViewLine))), new BuilderContext(AssignerRegularity.C, reasonCollection ?? (reasonCollection = new ServerQueue(LoadStream))), 
                    new BuilderContext(AssignerRegularity.D, variableMap ?? (variableMap = new ServerQueue(CloneAspect)))
                }
             }, 
            { 
                AssignerRegularity.H, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.I, currentContainer ?? (currentContainer = new ServerQueue(FindIcon))), new BuilderContext(AssignerRegularity.A, windowHandle ?? (windowHandle = new ServerQueue(QuoteQueue))), new BuilderContext(AssignerRegularity.B, containerSet ?? (containerSet = new ServerQueue(RebuildActivity))), new BuilderContext(AssignerRegularity.E, idPosition ?? (idPosition = new ServerQueue(DeleteOutline))), new BuilderContext(AssignerRegularity.F, lockHeader ?? (lockHeader = new ServerQueue(RebuildBitmap))), new BuilderContext(AssignerRegularity.C, fontInitialized ?? (fontInitialized = new ServerQueue(IncreaseDockingPane))), 
                    new BuilderContext(AssignerRegularity.D, generatorInitialized ?? (generatorInitialized = new ServerQueue(DisableConnection)))
                }
             }, 
            { 
                AssignerRegularity.I, 
                new BuilderContext[] { 
                    new BuilderContext(AssignerRegularity.A, filterID ?? (filterID = new ServerQueue(ClonePage))), new BuilderContext(AssignerRegularity.B, activeHandler ?? (activeHandler = new ServerQueue(FreeForm))), new BuilderContext(AssignerRegularity.E, messageInstance ?? (messageInstance = new ServerQueue(ToggleActivator))), new BuilderContext(AssignerRegularity.F, captionLength ?? (captionLength = new ServerQueue(LoadControl))), new BuilderContext(AssignerRegularity.C, filterPosition ?? (filterPosition = new ServerQueue(DetachMemory))), new BuilderContext(AssignerRegularity.D, childSyncObject ?? (childSyncObject = new ServerQueue(InsertPath))), new BuilderContext(AssignerRegularity.G, lastNames ?? (lastNames = new ServerQueue(LoadIcon))), new BuilderContext(AssignerRegularity.H, activeReason ?? (activeReason = new ServerQueue(ConnectSolution))), 
                    new BuilderContext(AssignerRegularity.J, activeSession ?? (activeSession = new ServerQueue(ProcessDisk)))
                }
             }
        };

        /// <summary>
        /// These fields back the ServerQueue instances built in the table initializer above. They
        /// have no initializers of their own, so they are still null when that initializer, which
        /// comes first in text order, tests them with ??. Each name is used by exactly one table
        /// entry, so each field is assigned once, during type initialization.
        /// </summary>
        private static ServerQueue activeFont;
        private static ServerQueue sessionCache;
        private static ServerQueue uriHandle;
        private static ServerQueue pathCache;
        private static ServerQueue uriCache;
        private static ServerQueue previousHandler;
        private static ServerQueue activePropStore;
        private static ServerQueue session;
        private static ServerQueue cancelList;
        private static ServerQueue syncObjectDisposed;
        private static ServerQueue queryLength;
        private static ServerQueue cancelCount;
        private static ServerQueue reasonEnabled;
        private static ServerQueue propStoreSet;
        private static ServerQueue parentFont;
        private static ServerQueue namesDisposed;
        private static ServerQueue nameHandle;
        private static ServerQueue propStoreLength;
        private static ServerQueue firstHandler;
        private static ServerQueue currentCaption;
        private static ServerQueue categoryLength;
        private static ServerQueue dataEnabled;
        private static ServerQueue childSession;
        private static ServerQueue syncObjectSet;
        private static ServerQueue lockMap;
        private static ServerQueue logToken;
        private static ServerQueue valuesInitialized;
        private static ServerQueue reasonInstance;
        private static ServerQueue windowAvailable;
        private static ServerQueue windowToken;
        private static ServerQueue childManager;
        private static ServerQueue wrapperInitialized;
        private static ServerQueue timerHandle;
        private static ServerQueue queryEnabled;
        private static ServerQueue urlAvailable;
        private static ServerQueue pathID;
        private static ServerQueue idHeader;
        private static ServerQueue fontID;
        private static ServerQueue categoryEnabled;
        private static ServerQueue idLength;
        private static ServerQueue previousWrapper;
        private static ServerQueue urlEnabled;
        private static ServerQueue reasonCount;
        private static ServerQueue messageToken;
        private static ServerQueue currentNode;
        private static ServerQueue rootNames;
        private static ServerQueue parentKeywords;
        private static ServerQueue lockCache;
        private static ServerQueue activeNames;
        private static ServerQueue fontCache;
        private static ServerQueue queryCount;
        private static ServerQueue managerID;
        private static ServerQueue nodeInitialized;
        private static ServerQueue pathHandle;
        private static ServerQueue idInstance;
        private static ServerQueue reasonCollection;
        private static ServerQueue variableMap;
        private static ServerQueue currentContainer;
        private static ServerQueue windowHandle;
        private static ServerQueue containerSet;
        private static ServerQueue idPosition;
        private static ServerQueue lockHeader;
        private static ServerQueue fontInitialized;
        private static ServerQueue generatorInitialized;
        private static ServerQueue filterID;
        private static ServerQueue activeHandler;
        private static ServerQueue messageInstance;
        private static ServerQueue captionLength;
        private static ServerQueue filterPosition;
        private static ServerQueue childSyncObject;
        private static ServerQueue lastNames;
        private static ServerQueue activeReason;
        /// <summary>
        /// Holds the queue for the I-to-J entry. J has no row of its own, so this pairing is the
        /// only one with no mirrored entry.
        /// </summary>
        private static ServerQueue activeSession;

        /// <summary>
        /// Returns the pairing array stored for the given regularity, or null when that regularity
        /// has no row, as for J or any value outside A to I. The array returned is the very one
        /// held in the table, so a caller that writes into it changes what every later caller
        /// receives.
        /// </summary>
        public static BuilderContext[] ConnectTreeNode(AssignerRegularity queryID)
        {
            BuilderContext[] contextArray;
            // The parameter has the same name as the dictionary, so the class qualifier is what
            // selects the static table here.
            if (PathStack.queryID.TryGetValue(queryID, out contextArray))
            {
                return contextArray;
            }
            // Reached for J and for any AssignerRegularity value without a row. Callers get null
            // here, not an empty array, and must check for it.
            return null;
        }

        /// <summary>
        /// Packs a regularity code into the bits above the lowest ten and adds the second argument
        /// below them. For example, C with 5 gives (3 &lt;&lt; 10) + 5 = 3072 + 5 = 3077. The
        /// second argument is added, not masked, so the two parts stay apart only while it lies in
        /// 0 to 1023. A with 1024 gives 2048, the same result as B with 0.
        /// </summary>
        public static int NavigateDirectory(AssignerRegularity queryID, int activeFont)
        {
            // Code 20 is kept for every value that no case matches, including J. For example, J
            // with 7 gives (20 << 10) + 7 = 20480 + 7 = 20487.
            int num = 20;
            switch (queryID)
            {
                case AssignerRegularity.A:
                    num = 1;
                    break;

                case AssignerRegularity.B:
                    num = 2;
                    break;

                case AssignerRegularity.C:
                    num = 3;
                    break;

                case AssignerRegularity.D:
                    num = 4;
                    break;

                case AssignerRegularity.E:
                    num = 5;
                    break;

                case AssignerRegularity.F:
                    num = 6;
                    break;

                case AssignerRegularity.G:
                    num = 7;
                    break;

                case AssignerRegularity.H:
                    num = 8;
                    break;

                case AssignerRegularity.I:
                    num = 9;
                    break;

                // Unmatched values raise no exception; they fall through with the code 20 set
                // above.
                default:
                    break;
            }
            // Shifting by 10 multiplies the code by 1024, so codes 1 to 9 start at 1024 through
            // 9216 and the fallback code starts at 20480.
            return ((num << 10) + activeFont);
        }

        /// <summary>
        /// Row A factories all name regularity A and pass their two arguments in the order
        /// received. The string follows the target: PerAuxRouteIn for E, PerDryAuxRouteIn for F,
        /// PerStemRouteIn for C, PerDryStemRouteIn for D, PerMasterRouteIn for G,
        /// PerDryMasterRouteIn for H and FaderGrouping for I.
        /// </summary>
        private static NetworkFunctionId ReplaceWindow(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId RebuildView(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ReduceDomain(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId RebuildVector(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// IncreaseStore and LoadActivator in row G form the A–G pair for PerMasterRouteIn.
        /// </summary>
        private static NetworkFunctionId IncreaseStore(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ExitBuilder(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ExtractGroup's mirror is ClonePage in row I, which builds the same FaderGrouping
        /// function for regularity A with the arguments exchanged.
        /// </summary>
        private static NetworkFunctionId ExtractGroup(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.A, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// Row B factories repeat the row A strings target for target but name regularity B. Their
        /// mirrors are the argument-swapping factories in rows E, F, C, D, G, H and I.
        /// </summary>
        private static NetworkFunctionId ConnectView(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ReduceTreeNode(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId SearchClient(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DeployTreeNode(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// EditFile's mirror is ClearIcon in row G; the two differ only in argument order.
        /// </summary>
        private static NetworkFunctionId EditFile(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId HideView(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId CleanCommand(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.B, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId SplitProcess(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.E, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId RegisterDisk(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.E, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId JoinClient(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.E, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// Row E entries for A to D name the target's regularity and swap the arguments. E to A
        /// therefore yields the same PerAuxRouteIn function as ReplaceWindow from row A. For
        /// example, this factory given 3 and 8 passes A, 8, 3, and ReplaceWindow given 8 and 3 also
        /// passes A, 8, 3.
        /// </summary>
        private static NetworkFunctionId UpdateBookmark(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ResolveGroup(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ReplaceDevice is the swapped side of DisposeStore in row C, so this row E entry names C
        /// rather than E.
        /// </summary>
        private static NetworkFunctionId ReplaceDevice(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DetachAssistant(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// Row F follows row E's layout. It names regularity F and keeps the argument order for G,
        /// H and I, and it uses the dry aux string with swapped arguments for A to D.
        /// </summary>
        private static NetworkFunctionId CleanAssistant(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.F, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId UnregisterResource(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.F, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DetachTeltanex(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.F, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// These are the swapped counterparts of RebuildView, ReduceTreeNode, ClearTeltanex and
        /// SplitMenu. Each uses the same PerDryAuxRouteIn string and the target's regularity, with
        /// the arguments exchanged.
        /// </summary>
        private static NetworkFunctionId DisconnectPath(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ToggleToolbox(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ClearEmulator(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ViewPane mirrors SplitMenu in row D.
        /// </summary>
        private static NetworkFunctionId ViewPane(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// The row C factories that keep argument order all name regularity C. They cover E, F, the
        /// first C and D entries, G, H and I.
        /// </summary>
        private static NetworkFunctionId DisposeStore(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ClearTeltanex(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// PrintNode and PrintAspect are the two sides of the C-to-C pair. Both use the same string
        /// and regularity; PrintNode keeps the arguments in received order and PrintAspect swaps
        /// them.
        /// </summary>
        private static NetworkFunctionId PrintNode(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId HideStub(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId FreeQueue(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId FindDisk(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ProcessAssembly's mirror is DetachMemory in row I.
        /// </summary>
        private static NetworkFunctionId ProcessAssembly(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.C, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// The row C factories for A, B, the second C entry and the second D entry swap their
        /// arguments and name the target's regularity. They match the order-keeping stem factories
        /// of rows A, B, C and D.
        /// </summary>
        private static NetworkFunctionId ProcessAction(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId GenerateAssistant(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId PrintAspect(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// CloneAction is the stem side of the C–D pair as seen from row C. Its mirror is
        /// ExitSelection, the first C entry of row D.
        /// </summary>
        private static NetworkFunctionId CloneAction(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// The row D factories that keep argument order name regularity D. ExitSelection, the first
        /// C entry, uses the stem string and is the mirror of CloneAction in row C.
        /// </summary>
        private static NetworkFunctionId SearchConfig(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId SplitMenu(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ExitSelection(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// CleanConfig keeps argument order for the D-to-D pair; FormatBookmark below is its
        /// swapped side.
        /// </summary>
        private static NetworkFunctionId CleanConfig(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DeleteEmulator(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ConnectToolbar(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// DisposeOutline pairs with InsertPath in row I.
        /// </summary>
        private static NetworkFunctionId DisposeOutline(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.D, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// The swapped row D factories for A, B, the second C entry and the second D entry all use
        /// the dry stem string. UncheckContext mirrors HideStub in row C.
        /// </summary>
        private static NetworkFunctionId SearchStream(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DisableWindow(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId UncheckContext(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// FormatBookmark is the swapped side of the D-to-D pair and mirrors CleanConfig.
        /// </summary>
        private static NetworkFunctionId FormatBookmark(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ListActivity is the only row G entry that names G and keeps argument order. The other
        /// six name their target and swap, mirroring the G entries of rows A to F.
        /// </summary>
        private static NetworkFunctionId ListActivity(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.G, queryID, activeFont, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// These mirror the order-keeping PerMasterRouteIn factories of rows A, B, E, F, C and D,
        /// in that order.
        /// </summary>
        private static NetworkFunctionId LoadActivator(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ClearIcon(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId EnableDevice(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.E, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ViewLine(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.F, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId LoadStream(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// CloneAspect mirrors DeleteEmulator in row D.
        /// </summary>
        private static NetworkFunctionId CloneAspect(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// FindIcon is the only row H entry that keeps argument order. The remaining H entries
        /// mirror the PerDryMasterRouteIn factories of rows A to F.
        /// </summary>
        private static NetworkFunctionId FindIcon(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.H, queryID, activeFont, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId QuoteQueue(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId RebuildActivity(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DeleteOutline(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.E, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId RebuildBitmap(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.F, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId IncreaseDockingPane(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// DisableConnection mirrors ConnectToolbar in row D.
        /// </summary>
        private static NetworkFunctionId DisableConnection(int queryID, int activeFont)
        {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ClonePage(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.A, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId FreeForm(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.B, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ToggleActivator(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.E, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId LoadControl(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.F, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId DetachMemory(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.C, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId InsertPath(int queryID, int activeFont)
        {
            // InsertPath mirrors DisposeOutline. LoadIcon and ConnectSolution, below it, mirror
            // ListActivity and FindIcon.
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.D, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId LoadIcon(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.G, activeFont, queryID, AssignerFunctionLocation.B);
        }

        private static NetworkFunctionId ConnectSolution(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.H, activeFont, queryID, AssignerFunctionLocation.B);
        }

        /// <summary>
        /// ProcessDisk is the only factory that names J. With no J row there is no order-keeping
        /// counterpart, and NavigateDirectory gives J the fallback code 20.
        /// </summary>
        private static NetworkFunctionId ProcessDisk(int queryID, int activeFont)
        {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.J, activeFont, queryID, AssignerFunctionLocation.B);
        }
    }
}
