/*
 * Describes, for each assigner regularity, a master path's numbered routing endpoints and turns
 * them into live endpoint objects. Two static tables map each regularity to numbered
 * MethodProvider descriptors: one for activators and one for destinations. DisposeActivator builds
 * both endpoint lists for a SelectionResolver and registers an AudioSlotIORange that pairs
 * destinations with activators sharing a routing point. It then hands the lists on and opens each
 * endpoint. Each instance keeps one descriptor's values and listens to its master path's
 * format-change events. It uses them to report leg count and labels, fetch the per-leg processing
 * block, and reach the block that provides parameter control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    #region MasterPathRouting

    /// <summary>
    /// Each instance wraps one descriptor and the master path it belongs to. Index is the 1-based
    /// key the descriptor had in its table. Only the static factories below create instances,
    /// passing that key, the descriptor and the resolver.
    /// </summary>
    abstract class QueueContext : ILabelsFormat, IIndexed<int>
    {
        /// <summary>
        /// Chooses how SelectBookmark gets a block from a leg: nameToken calls QuoteNetwork,
        /// syncObjectLength calls RebuildAddin, and reasonCount looks up the block type held in
        /// activeKeywords.
        /// </summary>
        public enum StubScope { nameToken, reasonCount, syncObjectLength }

        /// <summary>
        /// An immutable descriptor of one endpoint. It holds the display name, the leg lookup
        /// scope, the routing point, two block types, an input number and the flag that
        /// CreateActivators reads.
        /// </summary>
        public struct MethodProvider
        {
            /// <summary>
            /// Display name; it becomes RouteName and is appended in ToString.
            /// </summary>
            public readonly string nameToken;
            /// <summary>
            /// The leg lookup scope, copied into namesList and switched on in SelectBookmark.
            /// </summary>
            public readonly StubScope reasonCount;
            /// <summary>
            /// The routing point, used as the join key between destinations and activators in
            /// RegisterSlotIORange.
            /// </summary>
            public readonly RoutingAssignerArgs.RoutingPoint syncObjectLength;
            /// <summary>
            /// Block type fetched from each leg when the scope is reasonCount; it defaults to
            /// InvalidBlock.
            /// </summary>
            public readonly Path.ProcessingBlockType activeKeywords;
            /// <summary>
            /// Block type on the master path that ClearAssembly asks for parameter control;
            /// InvalidBlock makes ClearAssembly return null.
            /// </summary>
            public readonly Path.ProcessingBlockType activeNames;
            /// <summary>
            /// Zero-based input number on the block. SelectBookmark needs a block with more inputs
            /// than this, and ClearAssembly passes it through.
            /// </summary>
            public readonly int colorEnabled;
            /// <summary>
            /// When true, CreateActivators builds a DriveDictionary for this descriptor instead of
            /// a ProcessScope.
            /// </summary>
            public readonly bool reasonInstance;
            /// <summary>
            /// Only the name, routing point and scope are required. Without the optional arguments
            /// the descriptor has no blocks, input 0 and the flag cleared.
            /// </summary>
            public MethodProvider(string nameToken, RoutingAssignerArgs.RoutingPoint reasonCount, StubScope syncObjectLength,
                 Path.ProcessingBlockType activeKeywords= Path.ProcessingBlockType.InvalidBlock,
                 Path.ProcessingBlockType activeNames = Path.ProcessingBlockType.InvalidBlock,
                 int colorEnabled= 0,
                 bool reasonInstance = false)
            {
                this.nameToken = nameToken;
                // The types decide the assignment here: the parameter named reasonCount carries
                // the routing point into syncObjectLength, and the next line stores the scope
                // argument in reasonCount.
                this.syncObjectLength = reasonCount;
                this.reasonCount = syncObjectLength;
                this.activeKeywords = activeKeywords;
                this.activeNames = activeNames;
                this.colorEnabled = colorEnabled;
                this.reasonInstance = reasonInstance;
            }
        }
        /// <summary>
        /// A bare input endpoint with no block types, whose legs resolve through QuoteNetwork.
        /// </summary>
        internal static readonly MethodProvider urlToken = new MethodProvider("Input", RoutingAssignerArgs.RoutingPoint.Input, StubScope.nameToken);
        /// <summary>
        /// The first channel input. ClearAssembly uses input 0 of InputIoSourceControl for it. The
        /// reorder option is read once, while the static fields initialize, and decides whether
        /// CreateActivators makes a DriveDictionary for it.
        /// </summary>
        internal static readonly MethodProvider logAvailable = new MethodProvider("Input A", RoutingAssignerArgs.RoutingPoint.Input, StubScope.nameToken, Path.ProcessingBlockType.InvalidBlock, Path.ProcessingBlockType.InputIoSourceControl, 0, Options.Options.HasChannelPathInputReorder);
        /// <summary>
        /// The second channel input on Input2. Each leg is looked up as its MonitorBlock, and its
        /// input number comes from GetDspInputNumber for MainB; it shares the reorder flag with the
        /// first input.
        /// </summary>
        internal static readonly MethodProvider colorCache = new MethodProvider("Input B", RoutingAssignerArgs.RoutingPoint.Input2, StubScope.reasonCount, Path.ProcessingBlockType.MonitorBlock, Path.ProcessingBlockType.InputIoSourceControl, InputProcessingBlock.GetDspInputNumber(InputProcessingBlock.Input.MainB), Options.Options.HasChannelPathInputReorder);
        /// <summary>
        /// Record Send and Record Return share the CueTalkback routing point, so whenever both are
        /// in the lists for a regularity, RegisterSlotIORange pairs them.
        /// </summary>
        internal static readonly MethodProvider firstGenerator = new MethodProvider("Record Send", RoutingAssignerArgs.RoutingPoint.CueTalkback, StubScope.reasonCount, Path.ProcessingBlockType.MonitorBlock, colorEnabled: 1);
        internal static readonly MethodProvider urlEnabled = new MethodProvider("Record Return", RoutingAssignerArgs.RoutingPoint.CueTalkback, StubScope.reasonCount, Path.ProcessingBlockType.MonitorBlock, colorEnabled: InputProcessingBlock.GetDspInputNumber(InputProcessingBlock.Input.RecordReturn));
        /// <summary>
        /// Same name and routing point as firstGenerator, but looked up on OutputBlock rather than
        /// MonitorBlock.
        /// </summary>
        internal static readonly MethodProvider addressPosition = new MethodProvider("Record Send", RoutingAssignerArgs.RoutingPoint.CueTalkback, StubScope.reasonCount, Path.ProcessingBlockType.OutputBlock, colorEnabled: 1);
        internal static readonly MethodProvider outputCollection = new MethodProvider("Record Return", RoutingAssignerArgs.RoutingPoint.CueTalkback, StubScope.reasonCount, Path.ProcessingBlockType.OutputBlock, colorEnabled: InputProcessingBlock.GetDspInputNumber(InputProcessingBlock.Input.RecordReturn));
        /// <summary>
        /// Cue input on the MaxIpTbMaster routing point, taken from the leg's OutputBlock.
        /// </summary>
        internal static readonly MethodProvider syncObject = new MethodProvider("Cue Input", RoutingAssignerArgs.RoutingPoint.MaxIpTbMaster, StubScope.reasonCount, Path.ProcessingBlockType.OutputBlock, colorEnabled: InputProcessingBlock.GetDspInputNumber(InputProcessingBlock.Input.Cue));
        /// <summary>
        /// Local talkback on MaxTbMaster, taken from the leg's TalkbackInjectBlock.
        /// </summary>
        internal static readonly MethodProvider containerCache = new MethodProvider("Local Talkback", RoutingAssignerArgs.RoutingPoint.MaxTbMaster, StubScope.reasonCount, Path.ProcessingBlockType.TalkbackInjectBlock, colorEnabled: PartitionScope.PublishDeployment(PartitionScope.InputSignal.LocalTalkback));

        /// <summary>
        /// Descriptor groups: the two channel inputs, then the same pair plus Record Return. The
        /// struct values are copied into the arrays when they are built.
        /// </summary>
        public static readonly MethodProvider[] previousNode = { logAvailable, colorCache };
        public static readonly MethodProvider[] urlID = { logAvailable, colorCache, urlEnabled };

        /// <summary>
        /// Talkback-channel input A: scope nameToken, no leg block, parameter control through input
        /// 0 of InputIoSourceControl, and no reorder flag.
        /// </summary>
        internal static readonly MethodProvider previousOutput = new MethodProvider("Input A", RoutingAssignerArgs.RoutingPoint.Input, StubScope.nameToken, Path.ProcessingBlockType.InvalidBlock, Path.ProcessingBlockType.InputIoSourceControl);
        /// <summary>
        /// Talkback-channel input B: identical to previousOutput except that parameter control uses
        /// input 1.
        /// </summary>
        internal static readonly MethodProvider optionsInitialized = new MethodProvider("Input B", RoutingAssignerArgs.RoutingPoint.Input2, StubScope.nameToken, Path.ProcessingBlockType.InvalidBlock, Path.ProcessingBlockType.InputIoSourceControl, 1);

        /// <summary>
        /// Side-chain endpoints, one per dynamics block. Each has its own DynMonitor routing point
        /// and reads input 1 of its block.
        /// </summary>
        internal static readonly MethodProvider generatorHandle = new MethodProvider("Compressor S/C", RoutingAssignerArgs.RoutingPoint.DynMonitor, StubScope.reasonCount, Path.ProcessingBlockType.CompBlock, colorEnabled: 1);
        internal static readonly MethodProvider categoryHeader = new MethodProvider("Gate S/C", RoutingAssignerArgs.RoutingPoint.DynMonitor2, StubScope.reasonCount, Path.ProcessingBlockType.GateBlock, colorEnabled: 1);
        internal static readonly MethodProvider optionsSet = new MethodProvider("Dyn 1 S/C", RoutingAssignerArgs.RoutingPoint.DynMonitor3, StubScope.reasonCount, Path.ProcessingBlockType.Dynamics1Block, colorEnabled: 1);
        internal static readonly MethodProvider uriPosition = new MethodProvider("Dyn 2 S/C", RoutingAssignerArgs.RoutingPoint.DynMonitor4, StubScope.reasonCount, Path.ProcessingBlockType.Dynamics2Block, colorEnabled: 1);

        /// <summary>
        /// Insert endpoints on Insert1 and InsertBlockA, all using input 1. The tables below use
        /// currentData as the send and parentGenerator as the return, so their shared routing point
        /// pairs them.
        /// </summary>
        internal static readonly MethodProvider lastValues = new MethodProvider("Insert Send", RoutingAssignerArgs.RoutingPoint.Insert1, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockA, colorEnabled: 1);
        internal static readonly MethodProvider parentAddress = new MethodProvider("Insert Return", RoutingAssignerArgs.RoutingPoint.Insert1, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockA, colorEnabled: 1);
        internal static readonly MethodProvider currentData = new MethodProvider("Insert Send A", RoutingAssignerArgs.RoutingPoint.Insert1, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockA, colorEnabled: 1);
        internal static readonly MethodProvider parentGenerator = new MethodProvider("Insert Return A", RoutingAssignerArgs.RoutingPoint.Insert1, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockA, colorEnabled: 1);
        /// <summary>
        /// The B insert on Insert2 and InsertBlockB: uriHandle is placed among destinations and
        /// generatorDisposed among activators.
        /// </summary>
        internal static readonly MethodProvider uriHandle = new MethodProvider("Insert Send B", RoutingAssignerArgs.RoutingPoint.Insert2, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockB, colorEnabled: 1);
        internal static readonly MethodProvider generatorDisposed = new MethodProvider("Insert Return B", RoutingAssignerArgs.RoutingPoint.Insert2, StubScope.reasonCount, Path.ProcessingBlockType.InsertBlockB, colorEnabled: 1);

        /// <summary>
        /// Output endpoint whose legs resolve through RebuildAddin; it is the first destination for
        /// every regularity except the channel and talkback ones.
        /// </summary>
        internal static readonly MethodProvider filterPosition = new MethodProvider("Output", RoutingAssignerArgs.RoutingPoint.Output, StubScope.syncObjectLength);
        /// <summary>
        /// Output taken from each leg's TalkbackInjectBlock.
        /// </summary>
        internal static readonly MethodProvider captionLength = new MethodProvider("Output", RoutingAssignerArgs.RoutingPoint.Output, StubScope.reasonCount, Path.ProcessingBlockType.TalkbackInjectBlock);
        /// <summary>
        /// Output taken from each leg's ToneIdTbInjectBlock; it is the first destination for
        /// PerChan and PerDryChan.
        /// </summary>
        internal static readonly MethodProvider queryInitialized = new MethodProvider("Output", RoutingAssignerArgs.RoutingPoint.Output, StubScope.reasonCount, Path.ProcessingBlockType.ToneIdTbInjectBlock);
        /// <summary>
        /// The talkback channel's first destination, sharing the ToneIdTbInjectBlock lookup with
        /// queryInitialized but named TB Out.
        /// </summary>
        internal static readonly MethodProvider handlerInstance = new MethodProvider("TB Out", RoutingAssignerArgs.RoutingPoint.Output, StubScope.reasonCount, Path.ProcessingBlockType.ToneIdTbInjectBlock);
        /// <summary>
        /// Monitor output on MaxOut, taken from each leg's MonitorBlock.
        /// </summary>
        internal static readonly MethodProvider fontHeader = new MethodProvider("Monitor Output", RoutingAssignerArgs.RoutingPoint.MaxOut, StubScope.reasonCount, Path.ProcessingBlockType.MonitorBlock);

        /// <summary>
        /// Matrix default input on Dsp2, input 0 of MultiInputBlock.
        /// </summary>
        internal static readonly MethodProvider nameAvailable = new MethodProvider("Default Input", RoutingAssignerArgs.RoutingPoint.Dsp2, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock);
        /// <summary>
        /// External inputs 1 to 6 use MultiInputBlock inputs 1 to 6. The first five use routing
        /// points Input to Input5; the sixth uses StereoMonitor.
        /// </summary>
        internal static readonly MethodProvider currentWindow = new MethodProvider("External Input 1", RoutingAssignerArgs.RoutingPoint.Input, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 1);
        internal static readonly MethodProvider childSession = new MethodProvider("External Input 2", RoutingAssignerArgs.RoutingPoint.Input2, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 2);
        internal static readonly MethodProvider versionHandle = new MethodProvider("External Input 3", RoutingAssignerArgs.RoutingPoint.Input3, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 3);
        internal static readonly MethodProvider logInstance = new MethodProvider("External Input 4", RoutingAssignerArgs.RoutingPoint.Input4, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 4);
        internal static readonly MethodProvider propStoreSet = new MethodProvider("External Input 5", RoutingAssignerArgs.RoutingPoint.Input5, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 5);
        internal static readonly MethodProvider pathHandle = new MethodProvider("External Input 6", RoutingAssignerArgs.RoutingPoint.StereoMonitor, StubScope.reasonCount, Path.ProcessingBlockType.MultiInputBlock, colorEnabled: 6);

        /// <summary>
        /// Activators per regularity, keyed by the 1-based index each instance receives. The same
        /// descriptor can appear under several regularities, and every CreateActivators call builds
        /// fresh instances from it. Every regularity listed here ends with Insert Return A and B;
        /// the dry regularities, other than PerDryChan, PerTalkbackChan and PerMatrixChan, hold
        /// only those two. A regularity missing from the table gives no activators.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, Dictionary<int, MethodProvider>> activatorsByRegularity = new Dictionary<AssignerRegularity, Dictionary<int, MethodProvider>>
                                                                                                                        {
                                                                                                                            {
                                                                                                                                AssignerRegularity.PerChan,
                                                                                                                                new Dictionary<int, MethodProvider>
                                                                                                                                {
                                                                                                                                    {1, logAvailable}, {2, colorCache}, {3, urlEnabled}, {4, generatorHandle}, {5, categoryHeader}, {6, parentGenerator}, {7, generatorDisposed}
                                                                                                                                }
                                                                                                                                },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, logAvailable}, {2, colorCache}, {3, urlEnabled}, {4, parentGenerator}, {5, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerAux,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, generatorHandle}, {2, categoryHeader}, {3, parentGenerator}, {4, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryAux,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, parentGenerator}, {2, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerStem,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, generatorHandle}, {2, categoryHeader}, {3, parentGenerator}, {4, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryStem,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, parentGenerator}, {2, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerMaster,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, generatorHandle}, {2, categoryHeader}, {3, parentGenerator}, {4, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                              AssignerRegularity.PerDryMaster,
                                                                                              new Dictionary<int, MethodProvider>
                                                                                              {
                                                                                                { 1, parentGenerator }, { 2, generatorDisposed }
                                                                                              }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerTalkbackChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, previousOutput}, {2, optionsInitialized}, {3, generatorHandle}, {4, categoryHeader}, {5, parentGenerator}, {6, generatorDisposed}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerMatrixChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, nameAvailable}, {2, generatorHandle}, {3, categoryHeader}, {4, parentGenerator}, {5, generatorDisposed}, {6, currentWindow}, {7, childSession}, {8, versionHandle}, {9, logInstance}, {10, propStoreSet}, {11, pathHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerTrackBus,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, parentGenerator}, {2, generatorDisposed}
                                                                                                        }
                                                                                            }
                                                                                           };

        /// <summary>
        /// Destinations per regularity, keyed the same way. PerChan and PerDryChan start with the
        /// ToneIdTb output and Record Send, PerTalkbackChan starts with TB Out, and the rest start
        /// with the RebuildAddin output. Every entry ends with Insert Send A and B, which the
        /// routing-point join pairs with the insert returns among the activators.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, Dictionary<int, MethodProvider>> destinationsByRegularity = new Dictionary<AssignerRegularity, Dictionary<int, MethodProvider>>
                                                                                                                        {
                                                                                                                            {
                                                                                                                                AssignerRegularity.PerChan,
                                                                                                                                new Dictionary<int, MethodProvider>
                                                                                                                                {
                                                                                                                                    {1, queryInitialized}, {2, firstGenerator}, {3, currentData}, {4, uriHandle}
                                                                                                                                }
                                                                                                                                },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, queryInitialized}, {2, firstGenerator}, {3, currentData}, {4, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerAux,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryAux,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerStem,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerDryStem,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerMaster,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                              AssignerRegularity.PerDryMaster,
                                                                                              new Dictionary<int, MethodProvider>
                                                                                              {
                                                                                                { 1, filterPosition }, { 2, currentData }, { 3, uriHandle }
                                                                                              }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerTalkbackChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, handlerInstance}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerMatrixChan,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            },
                                                                                            {
                                                                                                        AssignerRegularity.PerTrackBus,
                                                                                                        new Dictionary<int, MethodProvider>
                                                                                                        {
                                                                                                            {1, filterPosition}, {2, currentData}, {3, uriHandle}
                                                                                                        }
                                                                                            }
                                                                                           };

        /// <summary>
        /// Builds a new dictionary of new arrays on every read, so callers can change the result
        /// without touching the static table. Each read therefore pays for the copy.
        /// </summary>
        public static Dictionary<AssignerRegularity, MethodProvider[]> DisposeFunction
        {
            get
            {
                // Only the descriptor values are kept; the integer keys that become Index are
                // dropped.
                return destinationsByRegularity.ToDictionary(k => k.Key, k => k.Value.Values.ToArray());
            }
        }

        /// <summary>
        /// Destination descriptors for one regularity, or an empty array, not null, when the table
        /// has no entry for it.
        /// </summary>
        public static MethodProvider[] DeleteConnection(AssignerRegularity type)
        {
            Dictionary<int, MethodProvider> entries;
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for an
            // unlisted regularity.
            return destinationsByRegularity.TryGetValue(type, out entries) ? entries.Values.ToArray() : new MethodProvider[] { };
        }

        /// <summary>
        /// Activator counterpart of DisposeFunction, with the same copy-per-read behaviour.
        /// </summary>
        public static Dictionary<AssignerRegularity, MethodProvider[]> PrintMenu
        {
            get
            {
                return activatorsByRegularity.ToDictionary(k => k.Key, k => k.Value.Values.ToArray());
            }
        }

        /// <summary>
        /// Activator counterpart of DeleteConnection; an unlisted regularity also gives an empty
        /// array.
        /// </summary>
        public static MethodProvider[] IncreasePage(AssignerRegularity type)
        {
            Dictionary<int, MethodProvider> entries;
            return activatorsByRegularity.TryGetValue(type, out entries) ? entries.Values.ToArray() : new MethodProvider[] { };
        }

        /// <summary>
        /// One trace source shared by all instances; SelectBookmark writes its lookup failures
        /// here.
        /// </summary>
        protected static SeverityTraceSource sessionPosition = new SeverityTraceSource("MasterPathRouting");

        /// <summary>
        /// Returns a list of activators for an assigner
        /// </summary>
        private static List<ProcessScope> CreateActivators(SelectionResolver type)
        {
            // The list starts empty, so an unlisted regularity returns an empty list rather than
            // null.
            List<ProcessScope> activators = new List<ProcessScope>();

            Dictionary<int, MethodProvider> entries;
            if (activatorsByRegularity.TryGetValue(type.Regularity, out entries))
            {
                // The table key becomes the instance index, and reasonInstance picks the type.
                // With the reorder option on, PerChan gives DriveDictionary for keys 1 and 2 and
                // ProcessScope for keys 3 to 7; with it off, all seven are ProcessScope.
                activators.AddRange(entries.Select(e => e.Value.reasonInstance ? new DriveDictionary(e.Key, e.Value, type) : new ProcessScope(e.Key, e.Value, type)));
            }

            return activators;
        }

        /// <summary>
        /// Returns a list of destinations for an assigner
        /// </summary>
        private static List<DeploymentTree> CreateDestinations(SelectionResolver type)
        {
            List<DeploymentTree> dsts = new List<DeploymentTree>();

            Dictionary<int, MethodProvider> entries;
            if (destinationsByRegularity.TryGetValue(type.Regularity, out entries))
            {
                // Destinations are always DeploymentTree instances; the reasonInstance flag is not
                // consulted here.
                dsts.AddRange(entries.Select(e => new DeploymentTree(e.Key, e.Value, type)));
            }

            return dsts;
        }

        /// <summary>
        /// Fills in the lists of destinations and activators as well as the SlotIORange which controls
        /// mapping between them
        /// </summary>
        public static void DisposeActivator(SelectionResolver type, out List<DeploymentTree> dsts, out List<ProcessScope> activators)
        {
            // Both lists come from the same resolver's regularity, so they always describe the
            // same endpoint set.
            activators = CreateActivators(type);
            dsts = CreateDestinations(type);

            // Registration comes before CheckComponent, OrderResource and the OpenToolbox calls,
            // so the registry already holds the range when the endpoints are opened. The range
            // stores these same list objects.
            RegisterSlotIORange(type, dsts, activators);
            ToolbarAttribute.AddCommand.CheckComponent(type);
            // This is the list object stored in the range as Dests, so any change OrderResource
            // makes to it is also seen through the range.
            OutlineInfo.OrderResource(activators);

            // All destinations are opened before any activator.
            foreach (DeploymentTree d in dsts)
            {
                d.OpenToolbox();
            }

            foreach (ProcessScope d in activators)
            {
                d.OpenToolbox();
            }
        }

        /// <summary>
        /// Called with the SelectionResolver; only its Regularity and Regular are read.
        /// </summary>
        private static void RegisterSlotIORange(Path type, List<DeploymentTree> dsts, List<ProcessScope> activators)
        {
            // The slot name is derived from the regularity and Regular; the category id output is
            // not used by the code that follows.
            string name = BitmapConverter.SortVector(type.Regularity, type.Regular, out int categoryId);

            // Each destination is paired with every activator that has an equal routing point, and
            // endpoints without a match are left out. For PerChan, the destinations are Output,
            // CueTalkback, Insert1 and Insert2 and the activators include CueTalkback, Insert1 and
            // Insert2. That gives three pairs: Record Send/Return, Insert Send A/Return A and
            // Insert Send B/Return B. The LINQ join is deferred, so it runs over the lists
            // whenever it is enumerated.
            var pairs = dsts.Join(activators, x => x.RoutingPoint, x => x.RoutingPoint, (outl, actl) => new SourceDestPair(outl, actl));

            // The range is keyed by the regularity's sub-host id and Regular. The destination list
            // is assigned to Sources and the activator list to Dests, and each SourceDestPair
            // takes the destination first.
            AudioSlotIORange ioRange = new AudioSlotIORange(type.Regularity.ToSubHostId(), type.Regular)
            {
                SlotName = name,
                Sources = dsts,
                Dests = activators,
                Pairs = pairs
            };

            // Registered in the process-wide registry instance, once per DisposeActivator call.
            LocalAudioIORegistry.Instance.Register(ioRange);
        }
        /// <summary>
        /// The 1-based table key given to the constructor.
        /// </summary>
        public int Index => index;
        /// <summary>
        /// The descriptor's display name.
        /// </summary>
        public string RouteName => optionsDisposed;
        /// <summary>
        /// The routing point used to pair this endpoint in RegisterSlotIORange.
        /// </summary>
        public RoutingAssignerArgs.RoutingPoint RoutingPoint => parentVariable;
        /// <summary>
        /// Returns the format's display name, or an empty string when no format is found, so
        /// callers can test its Length instead of checking for null.
        /// </summary>
        public string FormatLabel
        {
            get
            {
                // Found through ProcessLine().SearchDatabase(), not GetFormat() as in NumLegs, and
                // without checking formatInvalidated.
                Format fmt = versionInitialized.ProcessLine().SearchDatabase();
                if (fmt != null) return fmt.DisplayName;
                return string.Empty;
            }
        }
        /// <summary>
        /// Produces one string per element of InsertPath, in order; elements with no format
        /// component give an empty string. The array length therefore follows InsertPath, not
        /// NumLegs.
        /// </summary>
        private string[] GetComponentStrings(Func<FormatComponent, string> type)
        {
            return versionInitialized.ProcessLine().InsertPath.Select(t => t.GetFormatComponent()).Select(component => component != null ? type(component) : string.Empty).ToArray();
        }
        /// <summary>
        /// Short label per leg; ComponentFullLabels below uses the full label with the same
        /// empty-string rule.
        /// </summary>
        public string[] ComponentLabels => GetComponentStrings(fc => fc.Label);
        public string[] ComponentFullLabels => GetComponentStrings(fc => fc.FullLabel);
        /// <summary>
        /// The instance acts as its own ILabelsFormat.
        /// </summary>
        public ILabelsFormat FormatLabeller => this;
        /// <summary>
        /// Tags the I/O with the name of the path's current format; a path with no format leaves
        /// it untagged.
        /// </summary>
        public void TagIoWithFormatName(PRIRORA.SolraLor.Domains.Io io)
        {
            // An empty label means the path has no format, and the I/O keeps the tags it already
            // had.
            string label = FormatLabel;
            if (label.Length != 0) io.SetOrAddTags(new PRIRORA.SolraLor.Tagging.Tag(label));
        }
        /// <summary>
        /// Hands out the leg lookup scope and the block type that SelectBookmark uses with them.
        /// </summary>
        public void CleanMethod(out StubScope type, out Path.ProcessingBlockType parent)
        {
            type = namesList;
            parent = rootNames;
        }

        /// <summary>
        /// Leg count of the master path's format. It is 0 when there is no format or while a format
        /// change is in progress.
        /// </summary>
        public int NumLegs()
        {
            Format fmt = versionInitialized.GetFormat();
            // With a two-component format this returns 2; between OnFormatChanging and
            // OnFormatChanged it returns 0 whatever the format reports.
            return fmt == null || formatInvalidated ? 0 : fmt.NumComponents;
        }

        public override string ToString()
        {
            // The null-conditional makes a missing master path print as an empty string before the
            // space.
            return versionInitialized?.ToString() + " " + optionsDisposed;
        }

        /// <summary>
        /// Raised with count 0 when a format change starts and with the new count when it finishes;
        /// both use the Rebuilt style.
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;
        private void RaiseNumLegsChanged(LegsConfigChangeEventArgs e)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            NumLegsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the block for leg index, or null after tracing an error when the leg, the block
        /// or its input count does not fit.
        /// </summary>
        protected BitmapSettings SelectBookmark(int index)
        {
            BitmapSettings pb = null;

            // Because this uses NumLegs, every index fails while a format change is in progress. A
            // negative index passes this check, but ElementAtOrDefault then returns null and the
            // second error is traced.
            if (index >= NumLegs())
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "GetSlaveProcessingBlock: leg {0} not valid for MasterPath {1}", index, versionInitialized);
            }
            else
            {
                // ElementAtOrDefault gives null for an out-of-range position instead of throwing.
                MenuItemEventArgs pathFormatComponent = versionInitialized.ProcessLine().InsertPath.ElementAtOrDefault(index);
                if (pathFormatComponent == null)
                {
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "GetSlaveProcessingBlock: Failed to find slave path for leg {0} of MasterPath {1}", index, versionInitialized);
                }
                else
                {
                    // The scope from the descriptor decides which accessor of the leg supplies the
                    // block.
                    if (namesList == StubScope.nameToken)
                    {
                        pb = pathFormatComponent.QuoteNetwork();
                    }
                    else if (namesList == StubScope.syncObjectLength)
                    {
                        pb = pathFormatComponent.RebuildAddin();
                    }
                    else if (namesList == StubScope.reasonCount)
                    {
                        // The cast gives null when the block found is not a BitmapSettings; in
                        // that case the method returns null without tracing.
                        pb = pathFormatComponent.GetProcessingBlock(rootNames) as BitmapSettings;
                    }
                    else
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0, "GetSlaveProcessingBlock: Unsupported RouteType {0}", namesList);
                    }

                    // activeReason is zero-based, so the block needs NumInputs greater than it.
                    // With colorEnabled 1, a one-input block is rejected and the trace reports
                    // that 2 inputs are needed.
                    if (pb != null && activeReason >= pb.NumInputs)
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0, "GetSlaveProcessingBlock: Block {0} supports {1} input(s), we need {2}", pb, pb.NumInputs, activeReason + 1);
                        pb = null;
                    }
                }
            }
            return pb;
        }

        /// <summary>
        /// Handler for the master path's format-changing notification, subscribed in the
        /// constructor.
        /// </summary>
        private void OnFormatChanging(FormatChangeType _)
        {
            // The flag is set before the event is raised, so subscribers calling NumLegs during
            // the event see 0.
            formatInvalidated = true;
            RaiseNumLegsChanged(new LegsConfigChangeEventArgs(0, LegsConfigChangeStyle.Rebuilt));
        }
        /// <summary>
        /// Handler for the finished format change.
        /// </summary>
        private void OnFormatChanged(FormatChangeType e)
        {
            // For a DspAllocation change nothing is reset or raised, so the flag stays as
            // OnFormatChanging left it. NumLegs then reports 0 until a change of another type
            // arrives.
            if (e != FormatChangeType.DspAllocation)
            {
                // Cleared first so that NumLegs() in the next line reports the new format's
                // component count.
                formatInvalidated = false;
                RaiseNumLegsChanged(new LegsConfigChangeEventArgs(NumLegs(), LegsConfigChangeStyle.Rebuilt));
                // Runs after subscribers have been told the new leg count.
                DetachLine();
            }
        }
        /// <summary>
        /// Hook run at the end of each non-DspAllocation format change; the base does nothing.
        /// </summary>
        protected virtual void DetachLine()
        {
        }
        /// <summary>
        /// Returns the parameter control for this endpoint's input on its control block, or null
        /// when the descriptor names no control block.
        /// </summary>
        internal IProvidesParameterControl ClearAssembly()
        {
            // For example, urlToken has InvalidBlock here and gets null, while logAvailable asks
            // InputIoSourceControl for input 0.
            if (currentSession == Path.ProcessingBlockType.InvalidBlock) return null;

            ProcessingBlock pb = versionInitialized.GetProcessingBlock(currentSession);

            // A null block also fails this test, so a missing block throws the same
            // ApplicationException as a block of the wrong type.
            if (!(pb is RegistryService))
                throw new ApplicationException(string.Format("Block {0} must implement {1} in order to provide parameter control", pb, typeof(RegistryService)));

            // The zero-based input number from the descriptor picks which input's control is
            // returned.
            return (pb as RegistryService).ClearAssembly(activeReason);
        }

        /// <summary>
        /// 1-based position from the descriptor table.
        /// </summary>
        private readonly int index;
        /// <summary>
        /// Leg lookup scope; the descriptor's reasonCount field.
        /// </summary>
        protected readonly StubScope namesList;
        /// <summary>
        /// Routing point; the descriptor's syncObjectLength field.
        /// </summary>
        protected readonly RoutingAssignerArgs.RoutingPoint parentVariable;
        /// <summary>
        /// Block type looked up on each leg when the scope is reasonCount.
        /// </summary>
        protected readonly Path.ProcessingBlockType rootNames;
        /// <summary>
        /// Block type used for parameter control; InvalidBlock disables it.
        /// </summary>
        protected readonly Path.ProcessingBlockType currentSession;
        /// <summary>
        /// Zero-based input number, checked in SelectBookmark and passed on by ClearAssembly.
        /// </summary>
        protected readonly int activeReason;
        /// <summary>
        /// The master path whose format and blocks every instance member reads.
        /// </summary>
        protected readonly SelectionResolver versionInitialized;
        /// <summary>
        /// Display name exposed as RouteName.
        /// </summary>
        protected readonly string optionsDisposed;
        private bool formatInvalidated; //this is set while the format is being changed - 
                                        //it indicates that NumLegs shouldn't use versionInitialized.GetFormat().NumComponents for display purposes 
        protected QueueContext(int index, MethodProvider provider, SelectionResolver masterPath)
        {
            // Every descriptor field is copied except reasonInstance, which only CreateActivators
            // reads.
            namesList = provider.reasonCount;
            parentVariable = provider.syncObjectLength;
            rootNames = provider.activeKeywords;
            currentSession = provider.activeNames;
            activeReason = provider.colorEnabled;
            versionInitialized = masterPath;
            optionsDisposed = provider.nameToken;
            // The handlers are attached to this master path, so masterPath must not be null. After
            // this, every format change on the path toggles formatInvalidated and raises
            // NumLegsChanged.
            masterPath.propStoreInstance += OnFormatChanging;
            masterPath.FormatChangedEvent += OnFormatChanged;
            // Assigned after the event subscriptions; no code in this constructor reads it before
            // then.
            this.index = index;
        }
    }
    #endregion
}
