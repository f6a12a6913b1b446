/*
 * Builds the concrete processing block for each block type on an audio path, taking per-regularity
 * settings from the ConfigCollection given at construction. MakeBlock switches on the block type
 * and either constructs a block directly or hands off to a private helper. The helpers read tables
 * keyed by ConfigCollection.DisconnectStub(regularity) and, in several cases, return null after
 * tracing an error when their table has no entry. Any null result, including an unknown type,
 * falls through to base.MakeBlock. FindStore separately picks the first block type a regularity's
 * ToggleControl order leads to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;
using Route = PRIRORA.AudioServer.PathLib.Path;

namespace AudioServer
{
  /// <summary>
  /// The DiskScope part of this class adds no members here; all building goes through MakeBlock,
  /// which overrides the base builder.
  /// </summary>
  internal class ComponentManager : PathProcessingBlockBuilder, DiskScope
  {
    /// <summary>
    /// The ConfigCollection is stored by the base class as its PathConfig, and BuildAssistant casts
    /// it back when the tables are read.
    /// </summary>
    public ComponentManager(ConfigCollection queryHeader)
      : base((PathConfig) queryHeader)
    {
    }

    /// <summary>
    /// Because the constructor always passes a ConfigCollection, this normally returns that object;
    /// the 'as' would give null only if PathConfig held some other PathConfig type.
    /// </summary>
    private ConfigCollection BuildAssistant => PathConfig as ConfigCollection;

    /// <summary>
    /// Returns the block type of the first processing element in the regularity's ToggleControl
    /// order, or 0 when nothing is found.
    /// </summary>
    public Route.ProcessingBlockType FindStore(
      AssignerRegularity queryHeader)
    {
      // Stays 0 unless every lookup below succeeds, so callers get 0 for a missing key, an empty
      // order, or no matching block type.
      Route.ProcessingBlockType processingBlockType = 0;
      ProcessingOrderElement[] processingOrderElementArray;
      // The Length check keeps the [0] access below from going past an empty array; a missing key
      // leaves the array unset and skips the block entirely.
      if (BuildAssistant.ToggleControl.TryGetValue(ConfigCollection.DisconnectStub(queryHeader), out processingOrderElementArray) && processingOrderElementArray.Length != 0)
      {
        ProcessingOrderElement nextItem = processingOrderElementArray[0];
        // A leading SourceStem or SourceStemLfe is passed over in favour of the next element; for
        // example [SourceStem, X] yields X, while [SourceStemLfe] alone yields Unknown because
        // there is no second entry.
        if (nextItem == ProcessingOrderElement.SourceStem || nextItem == ProcessingOrderElement.SourceStemLfe)
          nextItem = processingOrderElementArray.Length > 1 ? processingOrderElementArray[1] : ProcessingOrderElement.Unknown;
        // An element equal to the enum's zero value ends the search here and leaves the result at
        // 0.
        if (nextItem != 0)
        {
          // Only the first block type in the list returned for the element is used; a null or
          // empty list also leaves the result at 0.
          List<Route.ProcessingBlockType> list = TeltanexQueue.SearchAssembly(nextItem);
          if (list != null && list.Count > 0)
            processingBlockType = list[0];
        }
      }
      return processingBlockType;
    }

    /// <summary>
    /// Maps blockType to a new block, passing regularity and the int argument through to every
    /// constructor. Blocks not built here come from the base builder.
    /// </summary>
    public override ProcessingBlock MakeBlock(
      Route.ProcessingBlockType blockType,
      AssignerRegularity regularity,
      int regular,
      Route parentPath,
      out bool blockDeliberatelyNotMade)
    {
      // Only the base builder can set this to true; every block made in this switch leaves it
      // false.
      blockDeliberatelyNotMade = false;
      ProcessingBlock processingBlock = (ProcessingBlock) null;
      // Is null when parentPath is not a QueueSettings, and the cases that pass userData then hand
      // null to their block.
      QueueSettings userData = parentPath as QueueSettings;
      switch (blockType)
      {
        case Route.ProcessingBlockType.UpdateScheme:
          // UpdateScheme and Tx2 both build a TemplateLoader: this one takes its values from
          // ConfigCollection for the regularity, and the Tx2 case below uses fixed values labelled
          // "2".
          processingBlock = new TemplateLoader(regularity, regular, AutoSection.PathSolo, ConfigCollection.FindContext(regularity), true, !AssignerRegularityHelper.IsSlaveRegularity(regularity), (string) null, LedColourType.DarkRed, ConfigCollection.RegisterOutline(regularity), Options.Options.CollatesAndSortsPathFlowDspWrites);
          break;
        case Route.ProcessingBlockType.Tx2:
          processingBlock = new TemplateLoader(regularity, regular, AutoSection.PathMaster06, 0.0, false, false, "2", LedColourType.Emerald, false, Options.Options.CollatesAndSortsPathFlowDspWrites);
          break;
        case Route.ProcessingBlockType.CurrentCommand:
          processingBlock = new IconCollection(regularity, regular, AutoSection.PathOutputMonitor, ConfigCollection.SaveEditor(regularity, blockType), LedColourType.Pink);
          break;
        case Route.ProcessingBlockType.DownloadVia:
          processingBlock = new DriveFactory(regularity, regular, AutoSection.PathAux, ConfigCollection.SaveEditor(regularity, blockType), LedColourType.Magenta);
          break;
        case Route.ProcessingBlockType.BitmaskORing:
          processingBlock = new ActivatorManager(regularity, regular, AutoSection.PathAudio, LedColourType.Cyan, false);
          break;
        case Route.ProcessingBlockType.QueueData:
          processingBlock = new SelectionSerializer(regularity, regular, AutoSection.PathInput, ConfigCollection.GenerateActivity(regularity), LedColourType.DarkBlue);
          break;
        case Route.ProcessingBlockType.KnowledgeProvider:
          processingBlock = new QueueEditor(regularity, regular, AutoSection.PathInsert, LedColourType.Maroon);
          break;
        case Route.ProcessingBlockType.Downloading:
          processingBlock = new ConnectionContext(regularity, regular, AutoSection.InputFlow, ConfigCollection.SaveEditor(regularity, blockType));
          break;
        case Route.ProcessingBlockType.ServiceOptions:
          processingBlock = new GroupEditor(regularity, regular, AutoSection.FlowFlow, ConfigCollection.SaveEditor(regularity, blockType));
          break;
        case Route.ProcessingBlockType.CreateProgress:
          // ActualBackupMultiForm gets a ContextLoader that also receives the parent path; every
          // other regularity gets a DiskInvoker.
          processingBlock = ConfigCollection.DisconnectStub(regularity) == AssignerRegularity.ActualBackupMultiForm ? (ProcessingBlock) new ContextLoader(regularity, regular, parentPath, AutoSection.PathDsp, Options.Options.CollatesAndSortsPathFlowDspWrites) : (ProcessingBlock) new DiskInvoker(regularity, regular, AutoSection.PathPanner, Options.Options.CollatesAndSortsPathFlowDspWrites);
          break;
        case Route.ProcessingBlockType.SeparateProperty:
          // FreeCondition returns null when ReplacePage has no entry, which sends this type to
          // base.MakeBlock.
          processingBlock = FreeCondition(regularity, regular, userData);
          break;
        case Route.ProcessingBlockType.DrawLine:
          // JoinCommand returns null when SplitStub has no entry, which also falls through to the
          // base builder.
          processingBlock = JoinCommand(regularity, regular, parentPath);
          break;
        case Route.ProcessingBlockType.SwitchMode:
          processingBlock = new MemorySettings(regularity, regular, userData, AutoSection.DspCalc);
          break;
        case Route.ProcessingBlockType.GetSubstance:
          processingBlock = new ActivatorLayout(regularity, regular, AutoSection.PathFlow, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.ConnectAcross:
          processingBlock = new AspectResolver(regularity, regular, AutoSection.PathFlow, parentPath, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.UseLazy:
          processingBlock = new ProcessDesigner(regularity, regular, AutoSection.PathFlow, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.CurrentIndent:
          processingBlock = new GroupProvider(regularity, regular, AutoSection.PathFlow, parentPath);
          break;
        case Route.ProcessingBlockType.LoadComponent:
          processingBlock = new PaneList(regularity, regular, AutoSection.PathFlow, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.FetchCache:
          processingBlock = new PackageContext(regularity, regular, AutoSection.PathFlow, parentPath);
          break;
        case Route.ProcessingBlockType.LoadGraphics:
          processingBlock = DeleteStub(regularity, regular, userData);
          break;
        case Route.ProcessingBlockType.ChangeMenu:
          processingBlock = new WindowSet(regularity, regular, AutoSection.PathRational, ConfigCollection.UpdateVector(regularity));
          break;
        case Route.ProcessingBlockType.SetMinSize:
          processingBlock = new AssemblyHelper(regularity, regular, parentPath, AutoSection.PathRational);
          break;
        case Route.ProcessingBlockType.ModeNight:
          // ModeNight and ModeCta both build a StubType on PathSend and differ only in the label,
          // "A" or "B", and the LED colour.
          processingBlock = new StubType(regularity, regular, AutoSection.PathSend, "A", LedColourType.FullGreen);
          break;
        case Route.ProcessingBlockType.ModeCta:
          processingBlock = new StubType(regularity, regular, AutoSection.PathSend, "B", LedColourType.Teal);
          break;
        case Route.ProcessingBlockType.RegisterDefine:
          processingBlock = new NetworkCollection(regularity, regular, AutoSection.PathMatrix, ConfigCollection.SaveEditor(regularity, blockType), PRIRORA.AudioServer.ProcessingBlockLib.DelayProcessingBlockType.Path, LedColourType.Purple);
          break;
        case Route.ProcessingBlockType.ConcatenateTables:
          processingBlock = new PageLoader(regularity, regular, AutoSection.PathRecall, LedColourType.Pink);
          break;
        case Route.ProcessingBlockType.PushDirectory:
          processingBlock = new Symbol(regularity, regular, parentPath, AutoSection.PathConfigure, LedColourType.Teal);
          break;
        case Route.ProcessingBlockType.ContextEditor:
          // ClosePartition returns null when no feed points are configured, which leaves this type
          // to the base builder.
          processingBlock = ClosePartition(regularity, regular, userData, AutoSection.PathBuild);
          break;
        case Route.ProcessingBlockType.NewScheme:
          processingBlock = new PathSerializer(regularity, regular, AutoSection.PathFlow, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.RefreshMode:
          // RefreshMode picks its NetworkContext subtype from the regularity's settings in
          // ConnectEmulator, while Switching below always gets a plain NetworkContext with fixed
          // flags.
          processingBlock = ConnectEmulator(regularity, regular, AutoSection.PathFlow);
          break;
        case Route.ProcessingBlockType.Switching:
          processingBlock = new NetworkContext(regularity, regular, AutoSection.PathFlow, false, false, true, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.ActionQueueManager:
          processingBlock = new PanProcessingBlock(regularity, regular, AutoSection.PathPointer, true, Options.Options.SupportsThetaPan, false, false);
          break;
        case Route.ProcessingBlockType.StoreFigure:
          // The last argument tells FormContext whether ActionQueueManager is among the block
          // types listed in EditPartition for this regularity's key.
          processingBlock = new FormContext(regularity, regular, parentPath, BuildAssistant.EditPartition[ConfigCollection.DisconnectStub(regularity)].Contains(Route.ProcessingBlockType.ActionQueueManager));
          break;
        case Route.ProcessingBlockType.VerifyAddressing:
          processingBlock = new FormSettings(regularity, regular, AutoSection.PathRational);
          break;
        case Route.ProcessingBlockType.DeleteComponent:
          processingBlock = ChangeVector(regularity, regular);
          break;
        case Route.ProcessingBlockType.CheckPath:
          // IncreasePlugin chooses between two block classes depending on whether the build has
          // AFL/PFL bus paths.
          processingBlock = IncreasePlugin(regularity, regular, userData);
          break;
        case Route.ProcessingBlockType.EnterVariable:
          processingBlock = new DirectoryAttribute(regularity, regular, parentPath, AutoSection.DelayMap, LedColourType.DarkRed);
          break;
        case Route.ProcessingBlockType.AdjustBase:
          // The two SolutionType constructions differ only in their last argument:
          // IconContext.InsertDirectory() when UpdateVector is true for the regularity, otherwise
          // null.
          processingBlock = ConfigCollection.UpdateVector(regularity) ? new SolutionType(regularity, regular, ToolbarEditor.RebuildClient(regularity), IconContext.RebuildClient(regularity), IconContext.InsertDirectory()) : new SolutionType(regularity, regular, ToolbarEditor.RebuildClient(regularity), IconContext.RebuildClient(regularity), null);
          break;
        case Route.ProcessingBlockType.ControlPage:
          processingBlock = new ActionQueue(regularity, regular, parentPath, AutoSection.PathDsp, ConfigCollection.TestMemory(regularity));
          break;
        case Route.ProcessingBlockType.PreviewPage:
          // The final flag is true only for regularities whose DisconnectStub key is
          // ActualBackupMultiForm.
          processingBlock = new QueueProvider(regularity, regular, AutoSection.PathSolo, parentPath, ConfigCollection.DisconnectStub(regularity) == AssignerRegularity.ActualBackupMultiForm);
          break;
        case Route.ProcessingBlockType.DownloadComponent:
          processingBlock = new AspectQueue(regularity, regular, AutoSection.AigMap, parentPath);
          break;
        case Route.ProcessingBlockType.DownloadProperty:
          processingBlock = new RegistryScope(regularity, regular, AutoSection.EmbMap, parentPath);
          break;
        case Route.ProcessingBlockType.EditIcon:
          processingBlock = new IconEditor(regularity, regular, AutoSection.PathBuild);
          break;
        case Route.ProcessingBlockType.FunctionEditor:
          processingBlock = new FunctionDesigner(regularity, regular, parentPath);
          break;
        case Route.ProcessingBlockType.KnowledgeProviderSerializer:
          processingBlock = new BuilderSerializer(regularity, regular);
          break;
        // The serializer and deserializer block types both produce a BuilderSerializer built with
        // the same two arguments.
        case Route.ProcessingBlockType.KnowledgeProviderDeserializer:
          processingBlock = new BuilderSerializer(regularity, regular);
          break;
        case Route.ProcessingBlockType.EmulatorResolver:
          processingBlock = new EmulatorResolver(regularity, regular, AutoSection.PathDom, parentPath, LedColourType.DarkBlue);
          break;
        case Route.ProcessingBlockType.DomainFactory:
          processingBlock = new DomainFactory(regularity, regular, AutoSection.PathBehaviour, parentPath, ConfigCollection.OrderDevice(regularity), true, LedColourType.DarkRed);
          break;
        case Route.ProcessingBlockType.AddIn:
          processingBlock = new AddinSite(regularity, regular, IconContext.PrintClient());
          break;
        case Route.ProcessingBlockType.AggregateVar:
          processingBlock = new ComponentFactory(regularity, regular, parentPath);
          break;
        case Route.ProcessingBlockType.EditLocation:
          processingBlock = new NetworkStream(regularity, regular, parentPath);
          break;
        case Route.ProcessingBlockType.RefreshLayout:
          processingBlock = new DiskLayout(regularity, regular);
          break;
        case Route.ProcessingBlockType.PackagingOptions:
          processingBlock = new PackageEditor(regularity, regular);
          break;
        case Route.ProcessingBlockType.DuplicateComponent:
          processingBlock = new ProcessLoader(regularity, regular, AutoSection.PathFlow, parentPath, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.TableEditor:
          // The PackageTable is given a one-element regularity list that holds only
          // AnyPackageProperty.
          processingBlock = new PackageTable(regularity, regular, parentPath, AutoSection.PackageMap, new AssignerRegularity[1]
          {
            AssignerRegularity.AnyPackageProperty
          }, LedColourType.FullGreen);
          break;
        case Route.ProcessingBlockType.ContextLayout:
          processingBlock = new ContextLayout(regularity, regular, userData, AutoSection.PackageMap, LedColourType.Emerald);
          break;
        case Route.ProcessingBlockType.MenuController:
          processingBlock = new MenuItemConverter(regularity, regular, AutoSection.PathOutputMonitor, userData);
          break;
        case Route.ProcessingBlockType.ComponentManager:
          processingBlock = new ComponentService(regularity, regular);
          break;
        case Route.ProcessingBlockType.ClearView:
          processingBlock = ClearView(regularity, regular);
          break;
        default:
          // After this error trace, processingBlock is still null, so base.MakeBlock is still
          // asked for the block.
          s_trace.TraceEvent(TraceEventType.Error, 0, "Don't know how to create processing block {0} for {1}", (object) blockType, (object) parentPath);
          break;
      }
      // This one fallback covers unknown types and every helper that returned null; the base
      // builder decides blockDeliberatelyNotMade for those.
      if (processingBlock == null)
        processingBlock = base.MakeBlock(blockType, regularity, regular, parentPath, out blockDeliberatelyNotMade);
      return processingBlock;
    }

    /// <summary>
    /// Builds the ReferenceAttribute from the ReplacePage queues for the regularity's key, choosing
    /// which bus feed points map the queues use.
    /// </summary>
    private ReferenceAttribute FreeCondition(
      AssignerRegularity queryHeader,
      int currentKeywords,
      QueueSettings firstUserData)
    {
      ReferenceAttribute referenceAttribute = (ReferenceAttribute) null;
      ReferenceAttribute.ActivatorQueue[] activatorQueueArray;
      // A missing key leaves activatorQueueArray null, which sends the method down the error
      // branch.
      BuildAssistant.ReplacePage.TryGetValue(ConfigCollection.DisconnectStub(queryHeader), out activatorQueueArray);
      if (activatorQueueArray == null)
      {
        // Returns null after tracing, so MakeBlock falls back to the base builder.
        s_trace.TraceEvent(TraceEventType.Error, 0, "Don't know which regularities to route onto from {0}", (object) firstUserData);
      }
      else
      {
        // By default the block sees the whole FormatProject map, for every regularity.
        IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> busStoreView = BuildAssistant.FormatProject;
        BusFeedPoint processEntity;
        // When AttachOptions holds a single feed point for this key, it replaces the shared map
        // for this block.
        if (BuildAssistant.AttachOptions.TryGetValue(ConfigCollection.DisconnectStub(queryHeader), out processEntity))
        {
          BusFeedPoint[] feedPoints = new BusFeedPoint[1]
          {
            processEntity
          };
          // Every queue's DestMasterRegularity maps to the same one-element array. For example,
          // queues to A and B with feed point P give {A: [P], B: [P]}. Two queues with the same
          // destination make ToDictionary throw on the duplicate key.
          busStoreView = (IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]>) ((IEnumerable<ReferenceAttribute.ActivatorQueue>) activatorQueueArray).ToDictionary<ReferenceAttribute.ActivatorQueue, AssignerRegularity, BusFeedPoint[]>((Func<ReferenceAttribute.ActivatorQueue, AssignerRegularity>) (q => q.DestMasterRegularity), (Func<ReferenceAttribute.ActivatorQueue, BusFeedPoint[]>) (q => feedPoints));
        }
        referenceAttribute = new ReferenceAttribute(queryHeader, currentKeywords, firstUserData, AutoSection.PathPanner, activatorQueueArray, busStoreView, ConfigCollection.EditAction(queryHeader));
      }
      return referenceAttribute;
    }

    /// <summary>
    /// Chooses which NetworkContext class to build from the flags ConfigCollection reports for the
    /// regularity's key.
    /// </summary>
    private NetworkContext ConnectEmulator(
      AssignerRegularity queryHeader,
      int currentKeywords,
      AutoSection firstUserData)
    {
      // Metering replacement is on for every regularity except ActualBackupMultiForm.
      bool replaceWithMetering = !(ConfigCollection.DisconnectStub(queryHeader) == AssignerRegularity.ActualBackupMultiForm);
      bool intwriteToFile = ConfigCollection.ProcessSymbol(ConfigCollection.DisconnectStub(queryHeader));
      bool interpretAndWriteToTextFile = ConfigCollection.IncreaseStream(ConfigCollection.DisconnectStub(queryHeader));
      NetworkContext networkContext;
      // The ResolveTreeNode check comes first, so a regularity that passes it gets a FormTree even
      // when either file flag is also set.
      if (ConfigCollection.ResolveTreeNode(ConfigCollection.DisconnectStub(queryHeader)))
        networkContext = new FormTree(queryHeader, currentKeywords, firstUserData, replaceWithMetering, true, intwriteToFile, interpretAndWriteToTextFile, false, LedColourType.Emerald);
      else if (intwriteToFile || interpretAndWriteToTextFile)
        networkContext = new TextFileStream(queryHeader, currentKeywords, firstUserData, replaceWithMetering, true, intwriteToFile, interpretAndWriteToTextFile, false, LedColourType.Emerald);
      else
        networkContext = new NetworkContext(queryHeader, currentKeywords, firstUserData, replaceWithMetering, true, false, LedColourType.Emerald);
      return networkContext;
    }

    /// <summary>
    /// Builds a FunctionSet from the SplitStub entries for the regularity's key, or returns null
    /// after tracing an error when there are none.
    /// </summary>
    private FunctionSet JoinCommand(AssignerRegularity queryHeader, int currentKeywords, Route firstUserData)
    {
      FunctionSet functionSet = (FunctionSet) null;
      FunctionSet.TextFileSerializer[] textFileSerializerArray;
      BuildAssistant.SplitStub.TryGetValue(ConfigCollection.DisconnectStub(queryHeader), out textFileSerializerArray);
      if (textFileSerializerArray == null)
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "Don't know which bus regularities to create Bus Routing Group Master sections for from {0}", (object) firstUserData);
      }
      else
      {
        functionSet = new FunctionSet(queryHeader, currentKeywords, firstUserData, AutoSection.PathPanner, textFileSerializerArray);
      }
      return functionSet;
    }

    /// <summary>
    /// Builds the ResourceDictionary from the QuoteDockingPane feed points for the regularity's
    /// key, together with several per-regularity flags from ConfigCollection.
    /// </summary>
    private ResourceDictionary ChangeVector(AssignerRegularity queryHeader, int currentKeywords)
    {
      AssignerRegularity assignerRegularity = ConfigCollection.DisconnectStub(queryHeader);
      // A missing key gives null here rather than throwing, so that case reaches the constructor
      // with no feed points.
      BusFeedPoint[] source = BuildAssistant.QuoteDockingPane.TryGetValueOrDefault(assignerRegularity, null);
      BusFeedPoint? nullable;
      // The single feed point passed on is the first entry of the array, and it is left empty when
      // no array was found.
      nullable = source == null ? new BusFeedPoint?() : new BusFeedPoint?(source[0]);
      // The last argument is true only when the key itself is AnyPackage; the earlier flag tells
      // whether the key is listed in FreeNetwork.
      return new ResourceDictionary(queryHeader, currentKeywords, AutoSection.PathPattern, nullable, source, BuildAssistant.FreeNetwork.Contains(assignerRegularity), ConfigCollection.ResolveEditor(queryHeader), ConfigCollection.FreeLine(queryHeader), ConfigCollection.RemoveComponent(queryHeader), ConfigCollection.ConnectMemory(queryHeader), assignerRegularity == AssignerRegularity.AnyPackage);
    }

    /// <summary>
    /// Gathers the regularity's entries from four tables and passes them all to TeltanexQueue. This
    /// is the one helper here that never traces an error and never returns null.
    /// </summary>
    private TeltanexQueue DeleteStub(AssignerRegularity queryHeader, int currentKeywords, QueueSettings firstUserData)
    {
      AssignerRegularity assignerRegularity = ConfigCollection.DisconnectStub(queryHeader);
      ProcessingOrderElement[] queueRepeat;
      // Each TryGetValue on a missing key leaves its out variable at null, so TeltanexQueue must
      // accept null for any of the four lists.
      BuildAssistant.ToggleControl.TryGetValue(assignerRegularity, out queueRepeat);
      ProcessingOrderElement[] processingOrderElementArray;
      BuildAssistant.ConnectFunction.TryGetValue(assignerRegularity, out processingOrderElementArray);
      ProcessingOrderElement[] queueShuffle;
      BuildAssistant.UpdateServer.TryGetValue(assignerRegularity, out queueShuffle);
      Dictionary<ProcessingOrderElement, PathProcessingLocation[]> blockMappings;
      BuildAssistant.DisableOutline.TryGetValue(assignerRegularity, out blockMappings);
      return new TeltanexQueue(queryHeader, currentKeywords, firstUserData, AutoSection.PathPath, queueRepeat, processingOrderElementArray, queueShuffle, blockMappings);
    }

    /// <summary>
    /// Builds the output MenuItemQueue from the SplitPackage feed points for the regularity's key,
    /// or returns null after tracing when there are none.
    /// </summary>
    private MenuItemQueue ClosePartition(
      AssignerRegularity queryHeader,
      int currentKeywords,
      QueueSettings firstUserData,
      AutoSection timerMap)
    {
      MenuItemQueue queue1 = (MenuItemQueue) null;
      AssignerRegularity assignerRegularity = ConfigCollection.DisconnectStub(queryHeader);
      BusFeedPoint[] source;
      if (BuildAssistant.SplitPackage.TryGetValue(assignerRegularity, out source))
      {
        // AutomationQueueOutput is passed on only when DisableOutline has an entry for this key
        // and NavigateForm lists that location; otherwise the argument is left empty.
        PathProcessingLocation? nullable = !BuildAssistant.DisableOutline.ContainsKey(assignerRegularity) || !BuildAssistant.NavigateForm.Contains(PathProcessingLocation.AutomationQueueOutput) ? new PathProcessingLocation?() : new PathProcessingLocation?(PathProcessingLocation.AutomationQueueOutput);
        MenuItemQueue queue;
        // RensaviaTdifSupplier gets its own fixed flag set, ahead of the OrderAssembly check used for
        // every other regularity.
        if (assignerRegularity == AssignerRegularity.RensaviaTdifSupplier)
        {
          queue = new MenuItemQueue(queryHeader, currentKeywords, firstUserData, timerMap, source, true, false, true, true, false, false, false, false, nullable);
        }
        else
        {
          // When OrderAssembly is true, all eight flags are false; otherwise the first, second and
          // last four are true and the third and fourth are false.
          queue = ConfigCollection.OrderAssembly(queryHeader) ? new MenuItemQueue(queryHeader, currentKeywords, firstUserData, timerMap, source, false, false, false, false, false, false, false, false, nullable) : new MenuItemQueue(queryHeader, currentKeywords, firstUserData, timerMap, source, true, true, false, false, true, true, true, true, nullable);
        }
        queue1 = queue;
      }
      else
        s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find feed points for Output Block for regularity {0}", (object) queryHeader);
      return queue1;
    }

    /// <summary>
    /// Builds the solo block: a MethodStack when AFL/PFL bus paths are enabled, otherwise an
    /// ImageContext without a feed-point choice.
    /// </summary>
    private ProcessingBlock IncreasePlugin(
      AssignerRegularity queryHeader,
      int currentKeywords,
      QueueSettings firstUserData)
    {
      ProcessingBlock processingBlockHandler;
      if (Options.Options.HasAflPflBusPaths)
      {
        // Stays false when UpdateServer has no entry for the key, which gives the PFL-only feed
        // point.
        bool afl = false;
        ProcessingOrderElement[] postprocMethods;
        if (BuildAssistant.UpdateServer.TryGetValue(ConfigCollection.DisconnectStub(queryHeader), out postprocMethods))
        {
          // AFL/PFL is chosen only when the post-processing order for this key includes
          // DownmixLfePathway.
          if (((IEnumerable<ProcessingOrderElement>) postprocMethods).Contains<ProcessingOrderElement>(ProcessingOrderElement.DownmixLfePathway))
            afl = true;
        }
        processingBlockHandler = (ProcessingBlock) new MethodStack(queryHeader, currentKeywords, firstUserData, AutoSection.PathDsp, LedColourType.FullGreen, ConfigCollection.ReduceWindow(queryHeader), afl ? PathMainSoloFeedPoint.AflPfl : PathMainSoloFeedPoint.Pfl);
      }
      else
        processingBlockHandler = (ProcessingBlock) new ImageContext(queryHeader, currentKeywords, firstUserData, AutoSection.PathDsp, LedColourType.FullGreen, ConfigCollection.ReduceWindow(queryHeader));
      return processingBlockHandler;
    }

    /// <summary>
    /// Unlike the other helpers, this one checks the raw regularity rather than its DisconnectStub
    /// key.
    /// </summary>
    private static ComponentInvoker ClearView(AssignerRegularity queryHeader, int currentKeywords)
    {
      // Only an exact ActualBackupPtStride gets a MethodStream; every other regularity gets a
      // ComponentInvoker on OscData.
      if (queryHeader.Equals((object) AssignerRegularity.ActualBackupPtStride))
        return (ComponentInvoker) new MethodStream(queryHeader, currentKeywords);
      return new ComponentInvoker(queryHeader, currentKeywords, AutoSection.OscData);
    }
  }
}
