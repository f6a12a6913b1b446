/*
 * Builds two fixed lookup tables and keeps one of them for the whole process, chosen by
 * Options.Options.IsLiveFamily. Each table maps an AssignerRegularity to an array of NetworkList
 * entries. Each entry pairs a second (target) regularity with a private factory that turns two
 * ints into a NetworkFunctionId on the Outputs location. ShowAssistant hands out the array for a
 * regularity from the chosen table, and JoinCondition packs a per-regularity base number and a
 * file id into one int. Each factory either stamps the key's regularity and keeps the ints in
 * order, or stamps the target's regularity and swaps them, so almost every entry has a mirror
 * under its target's key that builds the same id. The static constructor fills both tables before
 * any member runs, so no call order is required.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner {
    public static class ImageAttribute {
        /// <summary>
        /// Table used when IsLiveFamily is true. Its keys are Approx32k, RobustLR, Approx96k,
        /// RobustMono, Approx48k, RobustLRMono, Approx192k, AvailTotal and FutureTotal. It has no
        /// key for StitchTotal, Available or Approx38, so ShowAssistant returns null for those
        /// while this table is active.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, NetworkList[]> nextPropStore;
        /// <summary>
        /// Table used when IsLiveFamily is false. It has seven keys: Approx32k, Approx96k,
        /// Approx48k, Approx192k, StitchTotal, Available and FutureTotal. RobustLR, RobustMono,
        /// RobustLRMono and AvailTotal have no key here.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, NetworkList[]> syncObjectCache;
        /// <summary>
        /// Refers to one of the two tables above, not a copy of it. It is assigned once in the
        /// static constructor and, being readonly, is never reassigned.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, NetworkList[]> activeManager;

        /// <summary>
        /// Runs once, before the first member access, and fills both tables even though only one is
        /// kept. Dictionary.Add throws on a repeated key, so adding the same regularity twice to
        /// one table would make type initialisation fail, and every later use of the class would
        /// throw TypeInitializationException.
        /// </summary>
        static ImageAttribute() {
            nextPropStore = new Dictionary<AssignerRegularity, NetworkList[]>();
            // Within an entry, the function name is set by whichever side of the pair is not
            // stamped into the id. Approx96k gives PerAuxRouteIn, RobustMono PerDryAuxRouteIn,
            // Approx48k PerStemRouteIn, RobustLRMono PerDryStemRouteIn, Approx192k
            // PerMasterRouteIn, AvailTotal PerDryMasterRouteIn and FutureTotal FaderGrouping.
            // Every factory in this list stamps Approx32k, the key, and passes the ints in order.
            nextPropStore.Add(AssignerRegularity.Approx32k,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, PublishSymbol),
                    new NetworkList(AssignerRegularity.RobustMono, FreeImage),
                    new NetworkList(AssignerRegularity.Approx48k, CheckComponent),
                    new NetworkList(AssignerRegularity.RobustLRMono, InsertLine),
                    new NetworkList(AssignerRegularity.Approx192k, SortAddin),
                    new NetworkList(AssignerRegularity.AvailTotal, InsertServer),
                    new NetworkList(AssignerRegularity.FutureTotal, SelectDrive)
                });
            // Same seven targets and names as the Approx32k list, with each factory stamping
            // RobustLR. Each of these ids has a mirror in the target's own list, for example
            // TogglePath and DetachDevice under Approx96k. Removing one side of such a pair leaves
            // the other one-sided.
            nextPropStore.Add(AssignerRegularity.RobustLR,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, TogglePath),
                    new NetworkList(AssignerRegularity.RobustMono, DisposeTreeNode),
                    new NetworkList(AssignerRegularity.Approx48k, DetachAction),
                    new NetworkList(AssignerRegularity.RobustLRMono, UnregisterServer),
                    new NetworkList(AssignerRegularity.Approx192k, CleanImage),
                    new NetworkList(AssignerRegularity.AvailTotal, InsertDialog),
                    new NetworkList(AssignerRegularity.FutureTotal, UpdateServer)
                });
            // The first three factories stamp Approx96k, the key, with the ints in order. The last
            // four stamp the target's regularity with the ints swapped, and all use PerAuxRouteIn
            // because Approx96k is the unstamped side. Example: ExtractFunction(3, 7) builds
            // PerAuxRouteIn on Approx32k with 7 then 3, the same arguments PublishSymbol(7, 3)
            // uses under the Approx32k key.
            nextPropStore.Add(AssignerRegularity.Approx96k,
                new[] {
                    new NetworkList(AssignerRegularity.Approx192k, FormatDevice),
                    new NetworkList(AssignerRegularity.AvailTotal, SearchDockingPane),
                    new NetworkList(AssignerRegularity.FutureTotal, NavigateSelection),
                    new NetworkList(AssignerRegularity.Approx32k, ExtractFunction),
                    new NetworkList(AssignerRegularity.RobustLR, DetachDevice),
                    new NetworkList(AssignerRegularity.Approx48k, SortDrive),
                    new NetworkList(AssignerRegularity.RobustLRMono, LoadGroup)
                });
            // Same layout as the Approx96k list. Three straight factories stamp RobustMono, then
            // four swapped ones use PerDryAuxRouteIn with the target's regularity. The swapped
            // ones pair with FreeImage, DisposeTreeNode, DeployProject and OpenStore.
            nextPropStore.Add(AssignerRegularity.RobustMono,
                new[] {
                    new NetworkList(AssignerRegularity.Approx192k, ClonePartition),
                    new NetworkList(AssignerRegularity.AvailTotal, EditAspect),
                    new NetworkList(AssignerRegularity.FutureTotal, SelectSymbol),
                    new NetworkList(AssignerRegularity.Approx32k, OpenProcess),
                    new NetworkList(AssignerRegularity.RobustLR, ReducePartition),
                    new NetworkList(AssignerRegularity.Approx48k, SplitBuilder),
                    new NetworkList(AssignerRegularity.RobustLRMono, DisconnectQueue)
                });
            // Eleven entries: seven straight ones stamping Approx48k, then four swapped
            // PerStemRouteIn ones. Targets repeat here. Approx48k occurs twice: InsertXmlFile and
            // PrintProject use the same name and regularity with opposite argument order.
            // RobustLRMono also occurs twice: UncheckMemory builds PerDryStemRouteIn on Approx48k,
            // while ResolveOptions builds PerStemRouteIn on RobustLRMono. A caller therefore
            // cannot treat the target as unique within one array.
            nextPropStore.Add(AssignerRegularity.Approx48k,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, ToggleAssembly),
                    new NetworkList(AssignerRegularity.RobustMono, DeployProject),
                    new NetworkList(AssignerRegularity.Approx48k, InsertXmlFile),
                    new NetworkList(AssignerRegularity.RobustLRMono, UncheckMemory),
                    new NetworkList(AssignerRegularity.Approx192k, ReduceBuilder),
                    new NetworkList(AssignerRegularity.AvailTotal, DeleteNetwork),
                    new NetworkList(AssignerRegularity.FutureTotal, ShowQueue),
                    new NetworkList(AssignerRegularity.Approx32k, SaveBitmap),
                    new NetworkList(AssignerRegularity.RobustLR, ClearDirectory),
                    new NetworkList(AssignerRegularity.Approx48k, PrintProject),
                    new NetworkList(AssignerRegularity.RobustLRMono, ResolveOptions)
                });
            // Built like the Approx48k list, with RobustLRMono in place of Approx48k. It has seven
            // straight factories, then four swapped PerDryStemRouteIn factories. RobustLRMono and
            // Approx48k each occur twice as targets.
            nextPropStore.Add(AssignerRegularity.RobustLRMono,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, DeleteView),
                    new NetworkList(AssignerRegularity.RobustMono, OpenStore),
                    new NetworkList(AssignerRegularity.Approx48k, CleanStub),
                    new NetworkList(AssignerRegularity.RobustLRMono, ToggleCondition),
                    new NetworkList(AssignerRegularity.Approx192k, DisposeAssembly),
                    new NetworkList(AssignerRegularity.AvailTotal, IncreasePath),
                    new NetworkList(AssignerRegularity.FutureTotal, ReduceConfig),
                    new NetworkList(AssignerRegularity.Approx32k, IncreaseAssistant),
                    new NetworkList(AssignerRegularity.RobustLR, ReplaceContext),
                    new NetworkList(AssignerRegularity.Approx48k, JoinActivator),
                    new NetworkList(AssignerRegularity.RobustLRMono, EditToolbox)
                });
            // Only DeleteXmlFile stamps Approx192k. The six others are swapped PerMasterRouteIn
            // factories that stamp the target. Each mirrors the straight PerMasterRouteIn entry
            // under that target's key.
            nextPropStore.Add(AssignerRegularity.Approx192k,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, DeleteXmlFile),
                    new NetworkList(AssignerRegularity.Approx32k, SplitFile),
                    new NetworkList(AssignerRegularity.RobustLR, ToggleReference),
                    new NetworkList(AssignerRegularity.Approx96k, HideServer),
                    new NetworkList(AssignerRegularity.RobustMono, ListStub),
                    new NetworkList(AssignerRegularity.Approx48k, RebuildLine),
                    new NetworkList(AssignerRegularity.RobustLRMono, RebuildAssistant)
                });
            // Same shape as the Approx192k list. OpenAspect stamps AvailTotal toward FutureTotal.
            // The six swapped factories all use PerDryMasterRouteIn with the target's regularity.
            nextPropStore.Add(AssignerRegularity.AvailTotal,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, OpenAspect),
                    new NetworkList(AssignerRegularity.Approx32k, EditDisk),
                    new NetworkList(AssignerRegularity.RobustLR, InsertPlugin),
                    new NetworkList(AssignerRegularity.Approx96k, RegisterComponent),
                    new NetworkList(AssignerRegularity.RobustMono, QuotePane),
                    new NetworkList(AssignerRegularity.Approx48k, ResolveCommand),
                    new NetworkList(AssignerRegularity.RobustLRMono, IncreaseBuilder)
                });
            // Every factory here is swapped and uses FaderGrouping with the target's regularity,
            // mirroring the straight FaderGrouping entry under each target key. ViewIcon, toward
            // Approx38, is the one entry in this table with no mirror, because Approx38 has no
            // key.
            nextPropStore.Add(AssignerRegularity.FutureTotal,
                new[] {
                    new NetworkList(AssignerRegularity.Approx32k, CloseSolution),
                    new NetworkList(AssignerRegularity.RobustLR, DisposeStore),
                    new NetworkList(AssignerRegularity.Approx96k, ToggleEmulator),
                    new NetworkList(AssignerRegularity.RobustMono, ExtractQueue),
                    new NetworkList(AssignerRegularity.Approx48k, UpdateStream),
                    new NetworkList(AssignerRegularity.RobustLRMono, RemovePlugin),
                    new NetworkList(AssignerRegularity.Approx192k, AllocatePane),
                    new NetworkList(AssignerRegularity.AvailTotal, DeployControl),
                    new NetworkList(AssignerRegularity.Approx38, ViewIcon)
                });
            // Same two-sided rule as nextPropStore: straight factories stamp the key, swapped ones
            // stamp the target, and the name follows the unstamped side. In addition to the names
            // above, StitchTotal gives PerTrackBusRouteIn and Available gives PerMixMinusRouteIn.
            // Only Approx32k and Approx48k are stamped on routing (RouteIn) names in this table.
            syncObjectCache = new Dictionary<AssignerRegularity, NetworkList[]>();
            // Six straight factories stamping Approx32k, one per target. Each is mirrored by a
            // swapped factory under that target's key, for instance GenerateMemory by AddMethod.
            syncObjectCache.Add(AssignerRegularity.Approx32k,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, GenerateMemory),
                    new NetworkList(AssignerRegularity.Approx48k, ClonePath),
                    new NetworkList(AssignerRegularity.Approx192k, DisposePlugin),
                    new NetworkList(AssignerRegularity.StitchTotal, SearchCondition),
                    new NetworkList(AssignerRegularity.Available, PrintDevice),
                    new NetworkList(AssignerRegularity.FutureTotal, QuoteComponent)
                });
            // RemoveEmulator stamps Approx96k toward FutureTotal. AddMethod and GenerateEmulator
            // are swapped PerAuxRouteIn factories stamping Approx32k and Approx48k.
            syncObjectCache.Add(AssignerRegularity.Approx96k,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, RemoveEmulator),
                    new NetworkList(AssignerRegularity.Approx32k, AddMethod),
                    new NetworkList(AssignerRegularity.Approx48k, GenerateEmulator)
                });
            // Eight entries: six straight ones stamping Approx48k, then two swapped PerStemRouteIn
            // factories. Approx48k is a target twice, once straight (CloseControl) and once
            // swapped (ToggleDirectory).
            syncObjectCache.Add(AssignerRegularity.Approx48k,
                new[] {
                    new NetworkList(AssignerRegularity.Approx96k, EnableResource),
                    new NetworkList(AssignerRegularity.Approx48k, CloseControl),
                    new NetworkList(AssignerRegularity.Approx192k, OrderResource),
                    new NetworkList(AssignerRegularity.StitchTotal, TestDockingPane),
                    new NetworkList(AssignerRegularity.Available, PublishLine),
                    new NetworkList(AssignerRegularity.FutureTotal, DetachComponent),
                    new NetworkList(AssignerRegularity.Approx32k, ProcessProject),
                    new NetworkList(AssignerRegularity.Approx48k, ToggleDirectory)
                });
            // One straight FaderGrouping entry, then swapped PerMasterRouteIn factories toward
            // Approx32k and Approx48k.
            syncObjectCache.Add(AssignerRegularity.Approx192k,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, ConnectControl),
                    new NetworkList(AssignerRegularity.Approx32k, GenerateDevice),
                    new NetworkList(AssignerRegularity.Approx48k, ExitServer)
                });
            // Same three-entry shape as the Approx192k list, with PerTrackBusRouteIn for the
            // swapped pair.
            syncObjectCache.Add(AssignerRegularity.StitchTotal,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, ClonePlugin),
                    new NetworkList(AssignerRegularity.Approx32k, AddPartition),
                    new NetworkList(AssignerRegularity.Approx48k, RebuildStore)
                });
            // Same three-entry shape again, with PerMixMinusRouteIn for the swapped pair.
            syncObjectCache.Add(AssignerRegularity.Available,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, CloneEditor),
                    new NetworkList(AssignerRegularity.Approx32k, RemoveDatabase),
                    new NetworkList(AssignerRegularity.Approx48k, ProcessAssistant)
                });
            // All entries use FaderGrouping. ReplacePath is the straight entry stamping
            // FutureTotal, and the other seven are swapped and stamp the target. FutureTotal
            // therefore occurs twice as a target: ReplacePath(a, b) and BatchBuildConnection(b, a)
            // use the same arguments.
            syncObjectCache.Add(AssignerRegularity.FutureTotal,
                new[] {
                    new NetworkList(AssignerRegularity.FutureTotal, ReplacePath),
                    new NetworkList(AssignerRegularity.Approx32k, LoadDatabase),
                    new NetworkList(AssignerRegularity.Approx96k, CopyAssistant),
                    new NetworkList(AssignerRegularity.Approx48k, FindDeployment),
                    new NetworkList(AssignerRegularity.Approx192k, SortActivator),
                    new NetworkList(AssignerRegularity.StitchTotal, DisconnectAssembly),
                    new NetworkList(AssignerRegularity.Available, DisposeIcon),
                    new NetworkList(AssignerRegularity.FutureTotal, BatchBuildConnection)
                });
            // IsLiveFamily is read only here. A later change to it does not switch tables, because
            // the static constructor never runs again.
            activeManager = Options.Options.IsLiveFamily ? nextPropStore : syncObjectCache;
        }

        /// <summary>
        /// Returns the stored array for the regularity from the active table, or null when that
        /// table has no such key. The array itself is returned, not a copy, so writing into it
        /// changes what every later caller sees. Entries keep the order in which the static
        /// constructor listed them.
        /// </summary>
        public static NetworkList[] ShowAssistant(AssignerRegularity dimensionRate) {
            NetworkList[] images;
            return activeManager.TryGetValue(dimensionRate, out images) ? images : null;
        }

        /// <summary>
        /// Puts a per-regularity base number above the low ten bits and adds fileId. It does not
        /// consult the active table, so both table modes share the same numbering.
        /// </summary>
        public static int JoinCondition(AssignerRegularity dimensionRate, int fileId) {
            // Base used for any regularity that has no case below.
            int baseAddress = 20;
            switch (dimensionRate) {
                case AssignerRegularity.Approx32k:
                    baseAddress = 1;
                    break;
                case AssignerRegularity.RobustLR:
                    baseAddress = 2;
                    break;
                case AssignerRegularity.Approx48k:
                    baseAddress = 3;
                    break;
                case AssignerRegularity.RobustLRMono:
                    baseAddress = 4;
                    break;
                case AssignerRegularity.Approx96k:
                    baseAddress = 5;
                    break;
                case AssignerRegularity.RobustMono:
                    baseAddress = 6;
                    break;
                case AssignerRegularity.Approx192k:
                    baseAddress = 7;
                    break;

                case AssignerRegularity.AvailTotal:
                    baseAddress = 8;
                    break;

                // The bases do not follow case order: StitchTotal is 9, Available 10, FutureTotal
                // 11 and Approx38 12.
                case AssignerRegularity.FutureTotal:
                    baseAddress = 11;
                    break;

                case AssignerRegularity.StitchTotal:
                    baseAddress = 9;
                    break;

                case AssignerRegularity.Available:
                    baseAddress = 10;
                    break;

                case AssignerRegularity.Approx38:
                    baseAddress = 12;
                    break;
            }

            // Shifting by 10 multiplies the base by 1024. Approx48k (base 3) with fileId 5 gives
            // 3077, and an unmatched regularity with fileId 0 gives 20480. The base can be
            // separated back out only while fileId is between 0 and 1023: Approx32k with fileId
            // 1024 gives 2048, the same value as RobustLR with fileId 0.
            return (baseAddress << 10) + fileId;
        }

        /// <summary>
        /// Straight factory: rData goes first and the key's regularity is stamped. Like every
        /// factory below, it creates a new NetworkFunctionId on the Outputs location and keeps no
        /// state.
        /// </summary>
        private static NetworkFunctionId PublishSymbol(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId FreeImage(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId CheckComponent(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId InsertLine(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SortAddin(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId InsertServer(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// FaderGrouping factory toward FutureTotal. It is mirrored by CloseSolution, which passes
        /// the ints the other way round.
        /// </summary>
        private static NetworkFunctionId SelectDrive(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Same seven names as the Approx32k run above, each stamped RobustLR with the ints in
        /// order.
        /// </summary>
        private static NetworkFunctionId TogglePath(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisposeTreeNode(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DetachAction(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId UnregisterServer(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId CleanImage(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId InsertDialog(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId UpdateServer(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustLR, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// The straight factories for the Approx96k key cover only the targets Approx192k,
        /// AvailTotal and FutureTotal.
        /// </summary>
        private static NetworkFunctionId FormatDevice(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx96k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SearchDockingPane(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx96k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId NavigateSelection(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx96k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped factory: bData goes first and the target's regularity, Approx32k, is stamped.
        /// ExtractFunction(r, b) is built with the same arguments as PublishSymbol(b, r).
        /// </summary>
        private static NetworkFunctionId ExtractFunction(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DetachDevice(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SortDrive(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId LoadGroup(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight factories stamping RobustMono toward Approx192k, AvailTotal and FutureTotal.
        /// </summary>
        private static NetworkFunctionId ClonePartition(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId EditAspect(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SelectSymbol(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerDryAuxRouteIn factories. Each uses the arguments of its target's straight
        /// factory with the ints exchanged, for example OpenProcess(r, b) matches FreeImage(b, r).
        /// </summary>
        private static NetworkFunctionId OpenProcess(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ReducePartition(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SplitBuilder(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisconnectQueue(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight run for the Approx48k key. InsertXmlFile, aimed at Approx48k itself, is paired
        /// with PrintProject in the same list.
        /// </summary>
        private static NetworkFunctionId ToggleAssembly(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DeployProject(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId InsertXmlFile(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId UncheckMemory(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ReduceBuilder(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DeleteNetwork(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ShowQueue(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerStemRouteIn factories. ResolveOptions stamps RobustLRMono, so it pairs with
        /// CleanStub and not with UncheckMemory, which sits under the same target.
        /// </summary>
        private static NetworkFunctionId SaveBitmap(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ClearDirectory(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId PrintProject(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ResolveOptions(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight run for the RobustLRMono key, using the same names as the Approx48k run.
        /// </summary>
        private static NetworkFunctionId DeleteView(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId OpenStore(int rData, int bData) {
            return new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId CleanStub(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ToggleCondition(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisposeAssembly(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId IncreasePath(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ReduceConfig(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustLRMono, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerDryStemRouteIn factories. For example, JoinActivator(r, b) uses the same
        /// arguments as UncheckMemory(b, r).
        /// </summary>
        private static NetworkFunctionId IncreaseAssistant(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ReplaceContext(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId JoinActivator(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId EditToolbox(int rData, int bData) {
            return new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// The only straight factory in the Approx192k list.
        /// </summary>
        private static NetworkFunctionId DeleteXmlFile(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx192k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerMasterRouteIn factories, one for each straight PerMasterRouteIn factory
        /// above. SplitFile, ToggleReference, HideServer, ListStub, RebuildLine and
        /// RebuildAssistant pair with SortAddin, CleanImage, FormatDevice, ClonePartition,
        /// ReduceBuilder and DisposeAssembly.
        /// </summary>
        private static NetworkFunctionId SplitFile(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ToggleReference(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId HideServer(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx96k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ListStub(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RebuildLine(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RebuildAssistant(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight factory stamping AvailTotal toward FutureTotal; DeployControl is its mirror.
        /// </summary>
        private static NetworkFunctionId OpenAspect(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.AvailTotal, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerDryMasterRouteIn factories. In order, they pair with InsertServer,
        /// InsertDialog, SearchDockingPane, EditAspect, DeleteNetwork and IncreasePath.
        /// </summary>
        private static NetworkFunctionId EditDisk(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId InsertPlugin(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RegisterComponent(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx96k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId QuotePane(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ResolveCommand(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId IncreaseBuilder(int rData, int bData) {
            return new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped FaderGrouping factories for the FutureTotal key, each stamping the target's
        /// regularity. For example, CloseSolution(r, b) uses the same arguments as SelectDrive(b,
        /// r).
        /// </summary>
        private static NetworkFunctionId CloseSolution(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisposeStore(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustLR, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ToggleEmulator(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx96k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ExtractQueue(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId UpdateStream(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RemovePlugin(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.RobustLRMono, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId AllocatePane(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx192k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DeployControl(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.AvailTotal, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Stamps Approx38, which has no key in either table. This id therefore has no mirror
        /// factory and is reached only through the FutureTotal list of nextPropStore.
        /// </summary>
        private static NetworkFunctionId ViewIcon(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx38, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// First syncObjectCache factory: straight and stamping Approx32k. Its mirror is AddMethod
        /// under the Approx96k key.
        /// </summary>
        private static NetworkFunctionId GenerateMemory(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ClonePath(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisposePlugin(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// PerTrackBusRouteIn and PerMixMinusRouteIn appear only in syncObjectCache factories. This
        /// class therefore never produces these ids while nextPropStore is active.
        /// </summary>
        private static NetworkFunctionId SearchCondition(int rData, int bData) {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId PrintDevice(int rData, int bData) {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId QuoteComponent(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx32k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight FaderGrouping factory toward FutureTotal, stamping Approx96k; it is mirrored by
        /// CopyAssistant.
        /// </summary>
        private static NetworkFunctionId RemoveEmulator(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx96k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerAuxRouteIn factories under the Approx96k key. For example,
        /// GenerateEmulator(r, b) uses the same arguments as EnableResource(b, r).
        /// </summary>
        private static NetworkFunctionId AddMethod(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId GenerateEmulator(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight run for Approx48k in syncObjectCache, parallel to the Approx32k run that starts
        /// at GenerateMemory.
        /// </summary>
        private static NetworkFunctionId EnableResource(int rData, int bData) {
            return new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId CloseControl(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId OrderResource(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId TestDockingPane(int rData, int bData) {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId PublishLine(int rData, int bData) {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DetachComponent(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx48k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped PerStemRouteIn pair. ProcessProject mirrors ClonePath, and ToggleDirectory
        /// mirrors CloseControl within the same list.
        /// </summary>
        private static NetworkFunctionId ProcessProject(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ToggleDirectory(int rData, int bData) {
            return new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Approx192k list: ConnectControl stamps Approx192k, while GenerateDevice and ExitServer
        /// mirror DisposePlugin and OrderResource.
        /// </summary>
        private static NetworkFunctionId ConnectControl(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx192k, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId GenerateDevice(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ExitServer(int rData, int bData) {
            return new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// StitchTotal list: ClonePlugin stamps StitchTotal, while AddPartition and RebuildStore
        /// mirror SearchCondition and TestDockingPane.
        /// </summary>
        private static NetworkFunctionId ClonePlugin(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.StitchTotal, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId AddPartition(int rData, int bData) {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RebuildStore(int rData, int bData) {
            return new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Available list: CloneEditor stamps Available, while RemoveDatabase and ProcessAssistant
        /// mirror PrintDevice and PublishLine.
        /// </summary>
        private static NetworkFunctionId CloneEditor(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Available, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId RemoveDatabase(int rData, int bData) {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId ProcessAssistant(int rData, int bData) {
            return new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Straight FutureTotal-to-FutureTotal factory; BatchBuildConnection is its swapped twin in
        /// the same list.
        /// </summary>
        private static NetworkFunctionId ReplacePath(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.FutureTotal, rData, bData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// Swapped FaderGrouping factories for the FutureTotal key. In order, they mirror
        /// QuoteComponent, RemoveEmulator, DetachComponent, ConnectControl, ClonePlugin and
        /// CloneEditor.
        /// </summary>
        private static NetworkFunctionId LoadDatabase(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx32k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId CopyAssistant(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx96k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId FindDeployment(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx48k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId SortActivator(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Approx192k, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisconnectAssembly(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.StitchTotal, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        private static NetworkFunctionId DisposeIcon(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.Available, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }

        /// <summary>
        /// With the ints swapped, BatchBuildConnection(r, b) uses the same arguments as
        /// ReplacePath(b, r).
        /// </summary>
        private static NetworkFunctionId BatchBuildConnection(int rData, int bData) {
            return new NetworkFunctionId("FaderGrouping", AssignerRegularity.FutureTotal, bData, rData,
                                         AssignerFunctionLocation.Outputs);
        }
    }
}
