/*
 * Creates the processing blocks that make up a path. MakeBlock switches on the requested block
 * type and builds the matching block from settings in the FunctionContext. Most lookups are keyed
 * by the regularity that FunctionContext.IncreaseNode derives from the block's own regularity.
 * Block types that need several dictionary lookups go through private Make helpers. These return
 * null when their configuration entry is missing, and any null result falls through to the base
 * builder's MakeBlock. AddCommand is separate from block construction: it chooses a block type
 * from the first usable element of the configured processing order for a regularity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using static PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;
using XmlFileHelper = AudioServer.InputProcessingBlock;
using TextFileSettings = PRIRORA.AudioServer.ProcessingBlockLib.NameBlock;

namespace AudioServer
{
    /// <summary>
    /// Block builder that overrides MakeBlock from the base builder and reads all per-regularity
    /// settings through Config.
    /// </summary>
    internal class TeltanexSerializer : PathProcessingBlockBuilder, ClientOptions
    {
        /// <summary>
        /// The context is handed to the base builder, and Config reads it back from PathConfig.
        /// </summary>
        public TeltanexSerializer(FunctionContext pathConfig) : base(pathConfig)
        {
        }

        /// <summary>
        /// Because this uses an 'as' cast, it yields null if PathConfig is not a FunctionContext,
        /// and every Config member access below would then throw a NullReferenceException.
        /// </summary>
        private FunctionContext Config => PathConfig as FunctionContext;

        /// <summary>
        /// Reads the processing order for the derived regularity from ReplaceResource, skips a
        /// leading Input or Fader element, and maps the chosen element through
        /// OutlineContext.ConnectResource, returning the first block type it gets back.
        /// </summary>
        public ProcessingBlockType AddCommand(AssignerRegularity regularity)
        {
            // Stays 0 when there is no order entry, the order is empty, no element remains after
            // the skip, or the mapping yields no block types.
            ProcessingBlockType result = 0;

            ProcessingOrderElement[] array;
            if (Config.ReplaceResource.TryGetValue(FunctionContext.IncreaseNode(regularity), out array) && array.Length > 0)
            {
                var processingOrderElement = array[0];
                // Only the first element is checked for Input or Fader. For example, [Input, EQ]
                // selects EQ and [Fader] alone selects 0, but [Input, Fader] selects Fader because
                // the second element is not tested again.
                if (processingOrderElement == ProcessingOrderElement.Input || processingOrderElement == ProcessingOrderElement.Fader)
                {
                    processingOrderElement = ((array.Length <= 1) ? ((ProcessingOrderElement)0) : array[1]);
                }
                // The value 0 here marks that no element remains after the skip, so no mapping is
                // attempted.
                if (processingOrderElement != 0)
                {
                    var list = OutlineContext.ConnectResource(processingOrderElement);
                    // A null or empty mapping leaves the result at 0 rather than indexing into it.
                    if (list != null && list.Count > 0)
                    {
                        result = list[0];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one block for the given type, regularity and index. If this method produces no
        /// block, it returns whatever the base builder's MakeBlock produces.
        /// </summary>
        public override ProcessingBlock MakeBlock(ProcessingBlockType blockType, AssignerRegularity regularity, int regular, Path parentPath, out bool blockDeliberatelyNotMade)
        {
            // Cleared up front. Only the base builder call at the end can set it to anything else.
            blockDeliberatelyNotMade = false;

            ProcessingBlock processingBlock = null;
            // This is null when parentPath is not a BuilderInvoker. The cases that take serverPath
            // pass that null straight into their constructors or helpers.
            var serverPath = parentPath as BuilderInvoker;

            switch (blockType)
            {
                case ProcessingBlockType.FaderBlock:
                    // The primary fader's sixth argument is true only for regularities that
                    // IsSlaveRegularity does not report as slave.
                    processingBlock = new DirectoryInvoker(regularity, regular, AutoSection.Fader, FunctionContext.RebuildBookmark(regularity), true, !AssignerRegularityHelper.IsSlaveRegularity(regularity), null, LedColourType.Black, FunctionContext.SaveStub(regularity), Options.Options.CollatesAndSortsPathFlowDspWrites);
                    break;
                case ProcessingBlockType.FaderBlock2:
                    // The second fader uses fixed settings: a 0.0 value, two false flags, the
                    // label "2", and no per-regularity lookups.
                    processingBlock = new DirectoryInvoker(regularity, regular, AutoSection.Fader2, 0.0, false, false, "2", LedColourType.White, false, Options.Options.CollatesAndSortsPathFlowDspWrites);
                    break;
				case ProcessingBlockType.EQBlock:
			        processingBlock = new AspectOptions(regularity, regular, AutoSection.EQ, FunctionContext.RemoveResource(regularity, blockType), LedColourType.Green);
					break;
                case ProcessingBlockType.FilterBlock:
					processingBlock = new VectorInfo(regularity, regular, AutoSection.Filter, FunctionContext.RemoveResource(regularity, blockType), LedColourType.Magenta);
					break;
					
                case ProcessingBlockType.AllPassBlock:
                    processingBlock = new AllPass(regularity, regular, AutoSection.AllPassFilter, LedColourType.Yellow, false);
                    break;
                case ProcessingBlockType.CompBlock:
                    processingBlock = new DynamicsProcessingBlock(regularity, regular, AutoSection.Compressor, FunctionContext.ListXmlFile(regularity), LedColourType.LightBlue);
                    break;
                case ProcessingBlockType.GateBlock:
                    processingBlock = new ContextList(regularity, regular, AutoSection.Gate, LedColourType.Red);
                    break;
                case ProcessingBlockType.Dynamics1Block:
	                processingBlock = new ViewType(regularity, regular, AutoSection.Dynamics1, FunctionContext.RemoveResource(regularity, blockType));
                    break;
                case ProcessingBlockType.Dynamics2Block:
	                processingBlock = new NetworkTree(regularity, regular, AutoSection.Dynamics2, FunctionContext.RemoveResource(regularity, blockType));
                    break;
                case ProcessingBlockType.BusSummerBlock:
                    // When the derived regularity is PerSoloBus, a solo summer that also receives
                    // parentPath is built instead of the bus routing summer.
                    processingBlock = FunctionContext.IncreaseNode(regularity) == AssignerRegularity.PerSoloBus ? new BookmarkInvoker(regularity, regular, parentPath, AutoSection.Solo, Options.Options.CollatesAndSortsPathFlowDspWrites) : (ProcessingBlock)new EditorStream(regularity, regular, AutoSection.BusRouting, Options.Options.CollatesAndSortsPathFlowDspWrites);
                    break;
                case ProcessingBlockType.BusRoutingBlock:
                    // Returns null when ExitGroup has no routings for this regularity, which sends
                    // the request on to the base builder.
                    processingBlock = MakeRoutingBlock(regularity, regular, serverPath);
                    break;
				case ProcessingBlockType.BusRoutingGroupMasterBlock:
					// Returns null when ViewActivator has no entry, which likewise falls back to
					// the base builder.
					processingBlock = MakeBusRoutingGroupMaster(regularity, regular, parentPath);
					break;
				case ProcessingBlockType.MeterBlock:
					processingBlock = new TeltanexDesigner(regularity, regular, serverPath, AutoSection.Metering);
                    break;
                case ProcessingBlockType.MonitorBlock:
					processingBlock = new XmlFileHelper(regularity, regular, AutoSection.Input, LedColourType.White);
                    break;
				case ProcessingBlockType.InputReorderBlock:
					processingBlock = new BookmarkManager(regularity, regular, AutoSection.Input, parentPath, LedColourType.White);
                    break;
                case ProcessingBlockType.InputReorderSlaveBlock:
					processingBlock = new BuilderLoader(regularity, regular, AutoSection.Input, LedColourType.White);
                    break;
				case ProcessingBlockType.InputIoSourceControl:
	                processingBlock = new DockingPaneAttribute(regularity, regular, AutoSection.Input, parentPath);
                    break;
                case ProcessingBlockType.MultiInputBlock:
	                processingBlock = new TreeNodeSet(regularity, regular, AutoSection.Input, LedColourType.White);
                    break;
				case ProcessingBlockType.MultiInputIoSourceControl:
					processingBlock = new DockingPaneFactory(regularity, regular, AutoSection.Input, parentPath);
					break;
				case ProcessingBlockType.ProcessingOrderBlock:
					// Never returns null. Missing processing-order entries reach the constructor
					// as null arrays.
					processingBlock = MakeOutlineContext(regularity, regular, serverPath);
                    break;
                case ProcessingBlockType.NameBlock:
					processingBlock = new TextFileSettings(regularity, regular, AutoSection.Labels, FunctionContext.CloseXmlFile(regularity));
                    break;
                case ProcessingBlockType.ColourBlock:
					processingBlock = new ComponentSettings(regularity, regular, parentPath, AutoSection.Labels);
                    break;
                case ProcessingBlockType.InsertBlockA:
	                processingBlock = new WindowEditor(regularity, regular, AutoSection.Inserts, "A", LedColourType.Green);
		            break;
                case ProcessingBlockType.InsertBlockB:
                    processingBlock = new WindowEditor(regularity, regular, AutoSection.Inserts, "B", LedColourType.Cyan);
                    break;
                case ProcessingBlockType.DelayBlock:
                    processingBlock = new TeltanexCollection(regularity, regular, AutoSection.Delay, FunctionContext.RemoveResource(regularity, blockType), DelayProcessingBlockType.Path, LedColourType.Blue);
                    break;
                case ProcessingBlockType.FaderGroupingBlock:
	                processingBlock = new ComponentQueue(regularity, regular, AutoSection.VcaGrouping, LedColourType.Green);
                    break;
                case ProcessingBlockType.OutputBlock:
                    processingBlock = new TreeNode(regularity, regular, parentPath, AutoSection.Output, LedColourType.Cyan);
                    break;
                case ProcessingBlockType.AltOutputBlock:
		            // Returns null when ShowBitmap has no feed points for the derived regularity.
		            processingBlock = MakeOutputBlock(regularity, regular, serverPath, AutoSection.Output);
                    break;
                case ProcessingBlockType.TalkbackInjectBlock:
                    processingBlock = new TalkbackInjectBlock(regularity, regular, AutoSection.Input, LedColourType.White);
                    break;
                case ProcessingBlockType.BusTrimBlock:
                    // Picks among three input-style block classes depending on per-regularity
                    // capabilities.
                    processingBlock = MakeIconSettingsBlock(regularity, regular, AutoSection.Input);
                    break;
                case ProcessingBlockType.InputBlock:
                    processingBlock = new IconSettings(regularity, regular, AutoSection.Input, false, false, true, LedColourType.White);
                    break;
                case ProcessingBlockType.PanBlock:
                    processingBlock = new PanProcessingBlock(regularity, regular, AutoSection.Panning, true, Options.Options.SupportsThetaPan, false, false);
                    break;
                case ProcessingBlockType.MiscSettingsBlock:
                    // Tells the block whether the template for this regularity includes a
                    // PanBlock. This uses the AddTemplate indexer rather than TryGetValue, so a
                    // missing key is not handled at this point.
                    processingBlock = new EmulatorQueue(regularity, regular, parentPath, Config.AddTemplate[FunctionContext.IncreaseNode(regularity)].Contains(ProcessingBlockType.PanBlock));
                    break;
                case ProcessingBlockType.RalvodorBlock:
                    processingBlock = new ComponentOptions(regularity, regular, AutoSection.Labels);
                    break;
                case ProcessingBlockType.BusSettingsBlock:
                    processingBlock = MakePathCollection(regularity, regular);
                    break;
                case ProcessingBlockType.SoloBlock:
                    // Which solo block class is built depends on the HasAflPflBusPaths option.
                    processingBlock = MakeDeploymentBlock(regularity, regular, serverPath);
                    break;
                case ProcessingBlockType.MatrixSummerBlock:
                    processingBlock = new WindowQueue(regularity, regular, parentPath, AutoSection.Matrix, LedColourType.Black);
                    break;
                case ProcessingBlockType.RouteNames:
	                // When CloseXmlFile is true for the regularity, the route-names block gets a
	                // third ProcessScope value from OrderStub. Otherwise it is built with only the
	                // two CloneMethod values.
	                processingBlock = FunctionContext.CloseXmlFile(regularity) ? new PageStack(regularity, regular, DeploymentTree.CloneMethod(regularity), ProcessScope.CloneMethod(regularity), ProcessScope.OrderStub()) : new PageStack(regularity, regular, DeploymentTree.CloneMethod(regularity), ProcessScope.CloneMethod(regularity));
	                break;
                case ProcessingBlockType.SoloInPlaceBlock:
					processingBlock = new ImageScope(regularity, regular, parentPath, AutoSection.Solo, FunctionContext.FindToolbox(regularity));
		            break;
                case ProcessingBlockType.FaderDimBlock:
                    // The final flag is true only when the derived regularity is PerSoloBus,
                    // matching the bus summer case above.
                    processingBlock = new FaderDimProcessingBlock(regularity, regular, AutoSection.Fader, parentPath, FunctionContext.IncreaseNode(regularity) == AssignerRegularity.PerSoloBus);
                    break;
                case ProcessingBlockType.AutoMixMinusRemoveBlock:
                    processingBlock = new ProjectTree(regularity, regular, AutoSection.MixMinusBusRouting, parentPath);
		            break;
				case ProcessingBlockType.AutoMixMemberBlock:
					processingBlock = new MenuSettings(regularity, regular, AutoSection.AutoMix, parentPath);
					break;
				case ProcessingBlockType.ToneIdTbInjectBlock:
                    processingBlock = new BuilderCollection(regularity, regular, AutoSection.Output);
					break;
                case ProcessingBlockType.DirectOutSignalFlowBlock:
                    processingBlock = new MemoryStack(regularity, regular, parentPath);
                    break;
                case ProcessingBlockType.PreToneIdTbBlock:
					// PreToneIdTbBlock and EmptyPathBlock build the same block class with the same
					// arguments.
					processingBlock = new MemorySerializer(regularity, regular);
                    break;
                case ProcessingBlockType.EmptyPathBlock:
                    processingBlock = new MemorySerializer(regularity, regular);
                    break;
                case ProcessingBlockType.AfvBlock:
                    processingBlock = new PageLayout(regularity, regular, AutoSection.Afv, parentPath, LedColourType.LightBlue);
					break;
                case ProcessingBlockType.DynamicAutomationBlock:
                    processingBlock = new MenuCollection(regularity, regular, AutoSection.DynamicAutomation, parentPath, FunctionContext.SearchPath(regularity), true, LedColourType.Black);
                    break;
                case ProcessingBlockType.RoutedOfflineStatusBlock:
                    processingBlock = new Condition(regularity, regular, ProcessScope.CleanTemplate());
                    break;
				case ProcessingBlockType.VcaDisableProcessingBlock:
					processingBlock = new NodeDesigner(regularity, regular, parentPath);
                    break;
                case ProcessingBlockType.InputRouteControlBlock:
                    processingBlock = new DatabaseEventArgs(regularity, regular, parentPath);
                    break;
                case ProcessingBlockType.DawChanBlock:
                    processingBlock = new ImageEditor(regularity, regular);
                    break;
                case ProcessingBlockType.FaderRemoteBlock:
                    processingBlock = new MethodDictionary(regularity, regular);
                    break;
                case ProcessingBlockType.TalkbackGroupingBlock:
                    processingBlock = new VectorDictionary(regularity, regular, AutoSection.Input, parentPath, LedColourType.White);
                    break;
                case ProcessingBlockType.BackfeedBlock:
                    // The backfeed block is given PerMixMinus as its only regularity.
                    processingBlock = new BookmarkContext(regularity, regular, parentPath, AutoSection.BackfeedControl, new[] { AssignerRegularity.PerMixMinus }, LedColourType.Green);
                    break;
                case ProcessingBlockType.BackfeedBusBlock:
                    processingBlock = new ReferenceContext(regularity, regular, serverPath, AutoSection.BackfeedControl, LedColourType.White);
                    break;
                case ProcessingBlockType.FftOverlayBlock:
                    processingBlock = new SelectionProvider(regularity, regular, AutoSection.EQ, serverPath);
                    break;
                case ProcessingBlockType.PathEventProcessingBlock:
                    processingBlock = new StoreTable(regularity, regular);
                    break;
                case ProcessingBlockType.OscControlBlock:
                    // Picks the OSC block class from the undivided regularity, not from the
                    // IncreaseNode result.
                    processingBlock = MakeDockingPage(regularity, regular);
                    break;
                default:
                    // Unknown types are logged as errors and leave processingBlock null, so the
                    // base builder still gets a chance to build them.
                    PathProcessingBlockBuilder.s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Don't know how to create processing block {0} for {1}", new object[] { blockType, parentPath });
                    break;
            }

            // A null result here can come from the default case or from a helper whose
            // configuration lookup failed.
            return processingBlock ?? base.MakeBlock(blockType, regularity, regular, parentPath, out blockDeliberatelyNotMade);
        }


        /// <summary>
        /// Builds the bus routing block. Routings come from ExitGroup. Feed points come from
        /// UncheckBitmap by default, or, when CloseBookmark holds a single feed point for the
        /// regularity, from a map that sends every routing destination to that one point.
        /// </summary>
        private DirectoryContext MakeRoutingBlock(AssignerRegularity regularity, int regular, BuilderInvoker parentPath)
        {
            DirectoryContext result;
            DirectoryContext.AssistantManager[] routings;
            // The TryGetValue result is ignored. A missing key and a key mapped to null both leave
            // routings null and reach the error branch.
            Config.ExitGroup.TryGetValue(FunctionContext.IncreaseNode(regularity), out routings);
            if (routings == null)
            {
                PathProcessingBlockBuilder.s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Don't know which regularities to route onto from {0}", new object[] { parentPath });
                result = null;
            }
            else
            {
                // This default map is used whenever CloseBookmark has no entry for the derived
                // regularity.
                var dictionary = Config.UncheckBitmap;
                BusFeedPoint busFeedPoint;
                if (Config.CloseBookmark.TryGetValue(FunctionContext.IncreaseNode(regularity), out busFeedPoint))
                {
                    // A single one-element array is shared by every entry of the dictionary built
                    // below.
                    var busFeedPoints = new[]
                    {
                        busFeedPoint
                    };
                    // For example, routings whose destinations are A and B produce {A: [p], B:
                    // [p]}. ToDictionary throws ArgumentException if two routings share a
                    // DestMasterRegularity.
                    dictionary = routings.ToDictionary(routing => routing.DestMasterRegularity, routing => busFeedPoints);
                }
                result = new DirectoryContext(regularity, regular, parentPath, AutoSection.BusRouting, routings, dictionary, FunctionContext.DisableIcon(regularity));
            }
            return result;
        }

        /// <summary>
        /// Chooses the input block class by capability. The RemoveXmlFile check is tested first,
        /// then either of the two feature flags, and only then does it fall back to the plain
        /// IconSettings block.
        /// </summary>
        private IconSettings MakeIconSettingsBlock(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            IconSettings result;
            // False only for solo-bus regularities. It is passed to every variant.
            var flag = FunctionContext.IncreaseNode(regularity) != AssignerRegularity.PerSoloBus;
            // flag2 and flag3 are computed from the derived regularity once and reused in the
            // class choice and the constructor arguments.
            var flag2 = FunctionContext.ReduceProcess(FunctionContext.IncreaseNode(regularity));
            var flag3 = FunctionContext.BatchBuildGroup(FunctionContext.IncreaseNode(regularity));
            if (FunctionContext.RemoveXmlFile(FunctionContext.IncreaseNode(regularity)))
            {
                // Takes precedence even when flag2 and flag3 are both false.
                result = new ProcessCollection(regularity, regular, autoSection, flag, true, flag2, flag3, false, LedColourType.White);
            }
            else if (flag2 || flag3)
            {
                result = new ContextTree(regularity, regular, autoSection, flag, true, flag2, flag3, false, LedColourType.White);
            }
            else
            {
                // Reached only when flag2 and flag3 are both false, so this constructor does not
                // take them.
                result = new IconSettings(regularity, regular, autoSection, flag, true, false, LedColourType.White);
            }
            return result;
        }
        
        /// <summary>
        /// Builds the bus routing group master block from the ViewActivator routings for the
        /// derived regularity, or logs an error and returns null when there are none.
        /// </summary>
        private OutlineStack MakeBusRoutingGroupMaster(AssignerRegularity regularity, int regular, Path parentPath)
        {
            OutlineStack result;
            OutlineStack.BuilderOptions[] routings;
            // As in MakeRoutingBlock, a missing key and a null value are treated alike.
            Config.ViewActivator.TryGetValue(FunctionContext.IncreaseNode(regularity), out routings);
            if (routings == null)
            {
                PathProcessingBlockBuilder.s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Don't know which bus regularities to create Bus Routing Group Master sections for from {0}", new object[] { parentPath });
                result = null;
            }
            else
            {

                result = new OutlineStack(regularity, regular, parentPath, AutoSection.BusRouting, routings);
            }
            return result;
        }

        /// <summary>
        /// Builds the bus settings block. Feed points from HideTreeNode are optional, and when
        /// present their first element also becomes the block's single feed point.
        /// </summary>
        private PathCollection MakePathCollection(AssignerRegularity regularity, int regular)
        {
            var assignerRegularity = FunctionContext.IncreaseNode(regularity);
            // The bypass flag is true only when the derived regularity appears in
            // NavigateTextFile.
            var bypassPointAndRange = Config.NavigateTextFile.Contains(assignerRegularity);
            Config.HideTreeNode.TryGetValue(assignerRegularity, out BusFeedPoint[] busFeedPoints);
            // Stays null when HideTreeNode has no entry, and the null array is then passed along
            // with it.
            BusFeedPoint? busFeedPoint = null;
            if (busFeedPoints != null)
            {
                busFeedPoint = busFeedPoints[0];
            }
            // The last argument is true only when the derived regularity is PerDspChan.
            return new PathCollection(regularity, regular, AutoSection.BusSettings, busFeedPoint, busFeedPoints, bypassPointAndRange, FunctionContext.AllocateMemory(regularity), FunctionContext.AllocateToolbar(regularity), FunctionContext.FreeNode(regularity), FunctionContext.ReplaceProcess(regularity), assignerRegularity == AssignerRegularity.PerDspChan);
        }

        /// <summary>
        /// Gathers four optional processing-order settings for the derived regularity. Any that are
        /// missing are passed to the OutlineContext constructor as null.
        /// </summary>
        private OutlineContext MakeOutlineContext(AssignerRegularity regularity, int regular, BuilderInvoker parentPath)
        {
	        var assignerRegularity = FunctionContext.IncreaseNode(regularity);
            Config.ReplaceResource.TryGetValue(assignerRegularity, out ProcessingOrderElement[] commonRegularities);
            Config.ExtractSolution.TryGetValue(assignerRegularity, out ProcessingOrderElement[] headphoneRegularities);
            Config.ViewControl.TryGetValue(assignerRegularity, out ProcessingOrderElement[] additionalRegularities);
            Config.EditProject.TryGetValue(assignerRegularity, out Dictionary<ProcessingOrderElement, PathProcessingLocation[]> routeLocationsByPointType);
            return new OutlineContext(regularity, regular, parentPath, AutoSection.ProcessingOrder, commonRegularities, headphoneRegularities, additionalRegularities, routeLocationsByPointType);
        }

        /// <summary>
        /// Builds the alternate output block from the ShowBitmap feed points, choosing one of three
        /// fixed flag sets. It logs an error and returns null when no feed points are configured.
        /// </summary>
        private DeploymentSite MakeOutputBlock(AssignerRegularity regularity, int regular, BuilderInvoker parentPath, AutoSection autoSection)
        {
            DeploymentSite result;
            if (Config.ShowBitmap.TryGetValue(FunctionContext.IncreaseNode(regularity), out BusFeedPoint[] commonOutputPointages))
            {
                PathProcessingLocation? dimOperationLocation = null;
                // A dim location is set only when EditProject has an entry for the regularity and
                // CloseReference contains Output. Otherwise it stays null in all three variants.
                if (Config.EditProject.ContainsKey(FunctionContext.IncreaseNode(regularity)) && Config.CloseReference.Contains(PathProcessingLocation.Output))
                {
                    dimOperationLocation = PathProcessingLocation.Output;
                }

                // PerProcessingChan takes the first flag set. Other regularities take the second
                // if TestRegistry is true and the third otherwise. For example, a regularity that
                // is not PerProcessingChan and fails TestRegistry gets the set with
                // reasonInstance, parentData, wrapperCache, handlerAvailable and wrapperLength all
                // true.
                result = FunctionContext.IncreaseNode(regularity) == AssignerRegularity.PerProcessingChan ? new DeploymentSite(regularity, regular, parentPath, autoSection, commonOutputPointages, colorEnabled: true, reasonInstance: false, keywords: true, firstId: true, parentData: false, wrapperCache: false, handlerAvailable: false, wrapperLength: false, optionsCache: dimOperationLocation) : (FunctionContext.TestRegistry(regularity) ? new DeploymentSite(regularity, regular, parentPath, autoSection, commonOutputPointages, colorEnabled: false, reasonInstance: false, keywords: false, firstId: false, parentData: false, wrapperCache: false, handlerAvailable: false, wrapperLength: false, optionsCache: dimOperationLocation) : new DeploymentSite(regularity, regular, parentPath, autoSection, commonOutputPointages, colorEnabled: true, reasonInstance: true, keywords: false, firstId: false, parentData: true, wrapperCache: true, handlerAvailable: true, wrapperLength: true, optionsCache: dimOperationLocation));
            }
            else
            {
                PathProcessingBlockBuilder.s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find feed points for Output Block for regularity {0}", new object[]
                {
                    regularity
                });
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Builds the solo block. With AFL/PFL bus paths it uses StubDictionary and chooses its
        /// main feed point; without them it uses FormLayout, which takes no feed point.
        /// </summary>
        private ProcessingBlock MakeDeploymentBlock(AssignerRegularity regularity, int regular, BuilderInvoker parentPath)
        {
            ProcessingBlock result;
            if (Options.Options.HasAflPflBusPaths)
            {
                var flag = false;
                // The pre-tone/talkback-inject feed point is chosen only when the additional
                // processing order for the regularity contains ToneIdTbInject. A missing order
                // entry leaves PostAll.
                if (Config.ViewControl.TryGetValue(FunctionContext.IncreaseNode(regularity), out ProcessingOrderElement[] regularityProcessingOrders) && regularityProcessingOrders.Contains(ProcessingOrderElement.ToneIdTbInject))
                {
                    flag = true;
                }
                result = new StubDictionary(regularity, regular, parentPath, AutoSection.Solo, LedColourType.Green, FunctionContext.ViewBuilder(regularity), flag ? PathMainSoloFeedPoint.PreToneTbInject : PathMainSoloFeedPoint.PostAll);
            }
            else
            {
                result = new FormLayout(regularity, regular, parentPath, AutoSection.Solo, LedColourType.Green, FunctionContext.ViewBuilder(regularity));
            }
            return result;
        }
        
        /// <summary>
        /// Returns a SelectionTable, which the return type shows is usable as a
        /// DockingPaneDesigner, for PerOscControlPath. Every other regularity gets a plain
        /// DockingPaneDesigner for the Osc section.
        /// </summary>
        private static DockingPaneDesigner MakeDockingPage(AssignerRegularity regularity, int regular)
        {
            if (regularity.Equals(AssignerRegularity.PerOscControlPath))
            {
                return new SelectionTable(regularity, regular);
            }
            return new DockingPaneDesigner(regularity, regular, AutoSection.Osc);
        }
    }
}
