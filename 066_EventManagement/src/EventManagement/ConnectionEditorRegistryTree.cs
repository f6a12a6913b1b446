/*
 * Four event destinations turn an incoming boolean value into an action: pressing or switching
 * assigner controls, firing an input action, or driving a GPI output. They share a base whose
 * sealed ResolveDirectory runs the base step and then DisconnectImage, the per-destination
 * reaction. Settings arrive by two routes, DetachAction from a protobuf-serialized nested settings
 * class and RegisterSymbol from settings event args, while UpdateStream and SelectAction build
 * those same two forms from the current fields. DeleteSolution first tears everything down through
 * OpenActivator and then rebuilds the bindings, and ExitTreeNode upgrades values loaded from older
 * versions.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen;
using PRIRORA.UtilsLib;
using GpioLib = PRIRORA.NetworkTypes.GpioLib;

namespace EventManagement
{
  /// <summary>
  /// Base for destinations whose reaction to a value is DisconnectImage; subclasses can veto that
  /// reaction per call by overriding SelectActivity.
  /// </summary>
  public abstract class ConnectionEditorRegistryTree : ProcessStreamRegistryTree
  {
    protected ConnectionEditorRegistryTree(int urlList, int cancelInitialized)
      : base(urlList, cancelInitialized) { }

    /// <summary>
    /// Reacts to the value now held in OrderLine; it is called only from ResolveDirectory, and only
    /// after the base step there has run.
    /// </summary>
    protected abstract void DisconnectImage();

    /// <summary>
    /// Gate for DisconnectImage; returning false still lets the base ResolveDirectory step run but
    /// skips the destination's own reaction.
    /// </summary>
    protected virtual bool SelectActivity()
    {
      return true;
    }

    /// <summary>
    /// Sealed so every subclass keeps this order: the base step first, then the optional reaction.
    /// </summary>
    protected sealed override void ResolveDirectory()
    {
      base.ResolveDirectory();
      if (SelectActivity())
      {
        DisconnectImage();
      }
    }

    /// <summary>
    /// Common root for the nested settings types; the ProtoInclude tags 100 to 105 identify each
    /// subtype on the wire, so changing or reusing a tag breaks reading data already stored.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(NodeServiceRegistryTree.ConfigSiteRegistryTree))]
    [ProtoInclude(101, typeof(ContextScopeRegistryTree.ViewServiceRegistryTree))]
    [ProtoInclude(102, typeof(ContextHelperRegistryTree.EmulatorEventArgsRegistryTree))]
    [ProtoInclude(103, typeof(BitmapCollectionRegistryTree.DialogDictionaryRegistryTree))]
    [ProtoInclude(104, typeof(DockingPaneSettingsRegistryTree.SelectionQueueRegistryTree))]
    [ProtoInclude(105, typeof(ConfigManagerRegistryTree.NetworkDesignerRegistryTree))]
    public abstract class GroupDictionaryRegistryTree : ProcessStreamRegistryTree.MenuItemAttributeRegistryTree
    {
      /// <summary>
      /// Parameterless constructor for the serializer to create an empty instance before it fills
      /// the members.
      /// </summary>
      protected GroupDictionaryRegistryTree() { }
      protected GroupDictionaryRegistryTree(int urlList, int cancelInitialized)
        : base(urlList, cancelInitialized) { }
    }
  }

  /// <summary>
  /// Destination that binds one assigner control to the "AFVFire" function at the Worktops location
  /// and switches it on or off from a boolean value, optionally inverted.
  /// </summary>
  internal class ConfigManagerRegistryTree : ConnectionEditorRegistryTree
  {
    /// <summary>
    /// Prefix for the control id; the regular number is appended, so regular 3 gives this text
    /// followed by "3".
    /// </summary>
    private const string categoryID = "AfvEventDestinationHost";
    /// <summary>
    /// Controls registered by the last DeleteSolution, keyed by the function id they were assigned
    /// to; OpenActivator destroys and empties them.
    /// </summary>
    protected Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> categoryEnabled =
        new Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl>();
    /// <summary>
    /// Regularity of the target function; 0 means nothing is bound, and DeleteSolution then
    /// registers no control.
    /// </summary>
    protected AssignerRegularity keywordsCount;
    protected int queryCache;
    /// <summary>
    /// When true, DisconnectImage sends the opposite of the incoming value. Changing it needs no
    /// rebuild, because it is read only when sending.
    /// </summary>
    private bool CopyObjects;

    public ConfigManagerRegistryTree(int urlList, int cancelInitialized)
        : base(urlList, cancelInitialized) { }

    public AssignerRegularity InsertMenuItem
    {
      get { return keywordsCount; }
    }

    public int DetachBitmap
    {
      get { return queryCache; }
    }

    /// <summary>
    /// Rebuilds the binding from keywordsCount and queryCache; safe to call repeatedly because the
    /// first step clears the old controls, which also keeps the Add below from meeting a key that
    /// is already present.
    /// </summary>
    public override void DeleteSolution()
    {
      OpenActivator();
      base.DeleteSolution();
      if (keywordsCount != 0)
      {
        int connectExisting = queryCache;
        // A single-element array, so exactly one control is created, for regular queryCache.
        foreach (int regular in new[] {connectExisting})
        {
          var addtoListSelected = new NetworkFunctionId("AFVFire", keywordsCount, regular, 0,
                                                   AssignerFunctionLocation.Worktops);
          // The control id uses AssignerRegularity.Unchained and this destination's own urlList
          // and cancelInitialized, so each destination instance gets its own control.
          var renameCaption = new ControlId(categoryID + regular, AssignerRegularity.Unchained, urlList, cancelInitialized);
          var eventAssignerControl = new PRIRORA.AssignerLib.EventAssignerControl(renameCaption);
          PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(eventAssignerControl,
                                                          addtoListSelected,
                                                          AssignerFunctionLocation.Worktops);
          categoryEnabled.Add(addtoListSelected, eventAssignerControl);
        }
      }
    }

    /// <summary>
    /// Calls PrepareForDestroy on every registered control before clearing the map, so no control
    /// stays live after its entry is dropped, then runs the base teardown.
    /// </summary>
    public override void OpenActivator()
    {
      foreach (PRIRORA.AssignerLib.EventAssignerControl eventAssignerControl in categoryEnabled.Values)
      {
        eventAssignerControl.PrepareForDestroy();
      }
      categoryEnabled.Clear();
      base.OpenActivator();
    }

    /// <summary>
    /// Rebuilds only when the regularity or the regular actually changes; an identical pair leaves
    /// the existing control in place.
    /// </summary>
    public void RebuildConfig(AssignerRegularity urlList, int cancelInitialized)
    {
      if (keywordsCount != urlList || queryCache != cancelInitialized)
      {
        queryCache = cancelInitialized;
        keywordsCount = urlList;
        DeleteSolution();
      }
    }

    /// <summary>
    /// Applies settings restored from the serialized form; any other settings type is ignored.
    /// </summary>
    public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree urlList,
                                     SymbolRegistryTree cancelInitialized)
    {
      var tryObjectData = urlList as NetworkDesignerRegistryTree;
      if (tryObjectData != null)
      {
        CopyObjects = tryObjectData.UncheckSolution;
        RebuildConfig(tryObjectData.FreeConfig, tryObjectData.JoinComponent);
      }
    }

    /// <summary>
    /// Applies settings delivered as event args; any type other than
    /// AfvEventDestinationSettingsValueEventArgs is ignored.
    /// </summary>
    public override void RegisterSymbol(EventModuleSettingsValueEventArgs urlList)
    {
      var allFiltered = urlList as AfvEventDestinationSettingsValueEventArgs;
      if (allFiltered != null)
      {
        CopyObjects = allFiltered.Inverted;
        RebuildConfig(allFiltered.Regularity, allFiltered.Regular);
      }
    }

    /// <summary>
    /// Captures the current settings in the serializable form that DetachAction reads back.
    /// </summary>
    public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
    {
      return new NetworkDesignerRegistryTree(urlList, cancelInitialized, keywordsCount, queryCache, CopyObjects);
    }

    public override EventModuleSettingsValueEventArgs SelectAction()
    {
      var result = new AfvEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, keywordsCount, queryCache,
                                                                CopyObjects);
      return result;
    }

    /// <summary>
    /// Only boolean values act; any other value type is ignored. For example, a value of true with
    /// CopyObjects set sends Off and then Release to each control.
    /// </summary>
    protected override void DisconnectImage()
    {
      if (OrderLine is BoolValueEventArgs)
      {
        bool boolValue = (OrderLine as BoolValueEventArgs).BoolValue;
        if (CopyObjects)
        {
          boolValue = !boolValue;
        }
        foreach (KeyValuePair<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> keyValuePair in categoryEnabled)
        {
          keyValuePair.Value.Send(boolValue? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
          // Release follows every On or Off, so each value results in a complete press and release
          // on the control.
          keyValuePair.Value.Send(SwitchValueEventArgs.Release);
        }
      }
    }

    /// <summary>
    /// Serialized settings for ConfigManagerRegistryTree; members 1 to 3 hold the regularity, the
    /// regular and the invert flag.
    /// </summary>
    [ProtoContract]
    public class NetworkDesignerRegistryTree : GroupDictionaryRegistryTree
    {
      public NetworkDesignerRegistryTree() { }

      public NetworkDesignerRegistryTree(int urlList, int cancelInitialized, AssignerRegularity parentVersion,
                                        int childUrl, bool userDataID) : base(urlList, cancelInitialized)
      {
        FreeConfig = parentVersion;
        JoinComponent = childUrl;
        UncheckSolution = userDataID;
      }
      
      [ProtoMember(1)]
      public AssignerRegularity FreeConfig { get; private set; }
      
      [ProtoMember(2)]
      public int JoinComponent { get; private set; }
      
      [ProtoMember(3)]
      public bool UncheckSolution { get; private set; }
    }
  }

  /// <summary>
  /// Destination that fires an input action found through the EventManager's IOActionProvider,
  /// looked up by a pair of indices, when a true value arrives.
  /// </summary>
  internal class NodeServiceRegistryTree : ConnectionEditorRegistryTree
  {
    /// <summary>
    /// Taken from CueUniqueId of the settings args; together with namesLength it is the lookup key.
    /// Both start at 0.
    /// </summary>
    protected int lineList;
    protected int namesLength;
    /// <summary>
    /// Result of the lookup made by the last DeleteSolution. DisconnectImage only checks it for
    /// null and looks the action up again before firing.
    /// </summary>
    protected PRIRORA.TalbeVik.InputActionLib.InputAction userDataInitialized;
    public NodeServiceRegistryTree(int urlList, int cancelInitialized)
        : base(urlList, cancelInitialized)
    {
      lineList = 0;
      namesLength = 0;
    }

    public int DisconnectSymbol
    {
      get { return lineList; }
    }
    public int InsertConfig
    {
      get { return namesLength; }
    }

    /// <summary>
    /// Returns null when no IOActionProvider is set, so callers must handle a missing action.
    /// </summary>
    protected PRIRORA.TalbeVik.InputActionLib.InputAction SearchComponent()
    {
      return Singleton<EventManager>.Instance.IOActionProvider != null
                ? Singleton<EventManager>.Instance.IOActionProvider.ViewEditor(lineList, namesLength)
                : null;
    }
    public override void DeleteSolution()
    {
      OpenActivator();
      base.DeleteSolution();
      // Caches whether an action existed at rebuild time; a null here turns off firing until the
      // next rebuild.
      userDataInitialized = SearchComponent();
    }

    /// <summary>
    /// Acts only on a true boolean value. False values, values of any other type, and a null cached
    /// action do nothing.
    /// </summary>
    protected override void DisconnectImage()
    {
      if (userDataInitialized != null)
      {
        var flag = false;
        if (OrderLine is BoolValueEventArgs)
        {
          flag = (OrderLine as BoolValueEventArgs).BoolValue;
        }
        if (flag)
        {
          // Looks the action up again because the provider may now return a different result than
          // the cached one, and fires only if it is still found.
          var currentAction = SearchComponent();
          if (currentAction != null)
          {
            currentAction.Fire(null);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds only when either index changes, tearing down before the fields are updated.
    /// </summary>
    public void RebuildConfig(int urlList, int cancelInitialized)
    {
      if (lineList != urlList || namesLength != cancelInitialized)
      {
        OpenActivator();
        lineList = urlList;
        namesLength = cancelInitialized;
        DeleteSolution();
      }
    }

    /// <summary>
    /// Applies the two indices from the serialized form; other settings types are ignored.
    /// </summary>
    public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree urlList,
                                     SymbolRegistryTree cancelInitialized)
    {
      var tryObjectData = urlList as ConfigSiteRegistryTree;
      if (tryObjectData != null)
      {
        RebuildConfig(tryObjectData.ExtractPlugin, tryObjectData.UpdateAssembly);
      }
    }

    /// <summary>
    /// Maps CueUniqueId and InputActionIndex from the settings args onto the lookup key.
    /// </summary>
    public override void RegisterSymbol(EventModuleSettingsValueEventArgs urlList)
    {
      var allFiltered = urlList as CueEventDestinationSettingsValueEventArgs;
      if (allFiltered != null)
      {
        RebuildConfig(allFiltered.CueUniqueId, allFiltered.InputActionIndex);
      }
    }

    public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
    {
      return new ConfigSiteRegistryTree(urlList, cancelInitialized, lineList, namesLength);
    }

    public override EventModuleSettingsValueEventArgs SelectAction()
    {
      var result = new CueEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, lineList, namesLength);
      return result;
    }

    /// <summary>
    /// Serialized settings for NodeServiceRegistryTree: member 1 is the first lookup index and
    /// member 2 the second.
    /// </summary>
    [ProtoContract]
    public class ConfigSiteRegistryTree : GroupDictionaryRegistryTree
    {
      public ConfigSiteRegistryTree() { }

      public ConfigSiteRegistryTree(int urlList, int cancelInitialized, int parentVersion, int childUrl)
          : base(urlList, cancelInitialized)
      {
        ExtractPlugin = parentVersion;
        UpdateAssembly = childUrl;
      }

      [ProtoMember(1)]
      public int ExtractPlugin { get; private set; }
      
      [ProtoMember(2)]
      public int UpdateAssembly { get; private set; }
    }
  }

  /// <summary>
  /// Destination that registers assigner controls for a configurable network function and presses,
  /// switches on or switches off those controls according to the chosen FunctionDestinationOption.
  /// </summary>
  internal class ContextScopeRegistryTree : ConnectionEditorRegistryTree
  {
    private const string categoryID = "FunctionEventDestinationHost";
    protected Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> categoryEnabled =
        new Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl>();
    /// <summary>
    /// Target function; when it is null, has regularity 0 or sits at the Public location, no
    /// control is registered.
    /// </summary>
    protected NetworkFunctionId userDataCollection;
    protected string rootValues;
    protected FunctionDestinationOption keywordsPosition;
    /// <summary>
    /// From IgnoreRegular: when true, a control is registered for every regular of the function's
    /// regularity instead of only the stored one.
    /// </summary>
    protected bool rootWindow;
    /// <summary>
    /// Last state sent: set by On and Off, flipped by Toggle.
    /// </summary>
    private bool variableCollection;

    public ContextScopeRegistryTree(int urlList, int cancelInitialized)
        : base(urlList, cancelInitialized) 
    {
      keywordsPosition = FunctionDestinationOption.On;
    }

    /// <summary>
    /// Tears down the old controls, then registers one control per selected regular, each bound
    /// under a function id carrying that regular.
    /// </summary>
    public override void DeleteSolution()
    {
      OpenActivator();
      base.DeleteSolution();
      if (userDataCollection != null && userDataCollection.Regularity != 0 &&
        userDataCollection.Location != AssignerFunctionLocation.Public)
      {
        int connectExisting = userDataCollection.Regular;
        // With rootWindow set, the regulars come from AllRegulars for the regularity; otherwise
        // the list holds only the stored regular.
        IEnumerable<int> regulars = rootWindow
                                    ? AssignerRegularityHelper.AllRegulars(userDataCollection.Regularity)
                                    : new[] {connectExisting};
        foreach (int regular in regulars)
        {
          // With rootWindow set, the id is copied with the loop's regular substituted, so each
          // control is bound to its own regular; otherwise the stored id is used unchanged.
          var addtoListSelected = rootWindow
                                  ? new NetworkFunctionId(userDataCollection.Name, userDataCollection.Regularity,
                                                          regular, userDataCollection.Index, userDataCollection.Location)
                                  : userDataCollection;
          var closeLine = new ControlId(categoryID + regular, AssignerRegularity.Unchained, urlList, cancelInitialized);
          var eventAssignerControl = new PRIRORA.AssignerLib.EventAssignerControl(closeLine);
          PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(eventAssignerControl,
                                                          addtoListSelected, userDataCollection.Location);
          // Dictionary.Add throws if a function id is already present; the map was emptied by
          // OpenActivator at the start of this method.
          categoryEnabled.Add(addtoListSelected, eventAssignerControl);
        }
      }
    }

    /// <summary>
    /// Calls PrepareForDestroy on each control and empties the map before the base teardown.
    /// </summary>
    public override void OpenActivator()
    {
      foreach (PRIRORA.AssignerLib.EventAssignerControl eventAssignerControl in categoryEnabled.Values)
      {
        eventAssignerControl.PrepareForDestroy();
      }
      categoryEnabled.Clear();
      base.OpenActivator();
    }

    /// <summary>
    /// On follows the value and Off inverts it. Toggle, Toggle2 and ForceOff act only on true,
    /// doing a press, a switch on and a switch off. None and any other option do nothing.
    /// </summary>
    protected override void DisconnectImage()
    {
      if (OrderLine is BoolValueEventArgs)
      {
        bool boolValue = (OrderLine as BoolValueEventArgs).BoolValue;
        switch (keywordsPosition)
        {
          case FunctionDestinationOption.On:
            RegisterQueue(boolValue);
            break;
          case FunctionDestinationOption.Off:
            RegisterQueue(!boolValue);
            break;
          case FunctionDestinationOption.Toggle:
            if (boolValue) RemoveSymbol();
            break;
          case FunctionDestinationOption.Toggle2:
            if (boolValue) UncheckReference();
            break;
          case FunctionDestinationOption.ForceOff:
            if (boolValue) UnregisterDomain();
            break;
        }
      }
    }

    /// <summary>
    /// Unlike the two other assigner destinations, this one always rebuilds once settings arrive,
    /// even if they are unchanged.
    /// </summary>
    public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree urlList,
                                     SymbolRegistryTree cancelInitialized)
    {
      var tryObjectData = urlList as ViewServiceRegistryTree;
      if (tryObjectData != null)
      {
        userDataCollection = tryObjectData.CloseAssistant;
        rootValues = tryObjectData.FindPlugin;
        keywordsPosition = tryObjectData.PublishForm;
        rootWindow = tryObjectData.CleanAddin;

        // Rebuilds here because the function id and the rootWindow flag decide which controls
        // exist.
        DeleteSolution();
      }
    }

    /// <summary>
    /// Applies settings from FunctionEventDestinationSettingsValueEventArgs and rebuilds; other
    /// types are ignored.
    /// </summary>
    public override void RegisterSymbol(EventModuleSettingsValueEventArgs urlList)
    {
      var allFiltered = urlList as FunctionEventDestinationSettingsValueEventArgs;
      if (allFiltered != null)
      {
        userDataCollection = allFiltered.FunctionId;
        rootValues = allFiltered.DisplayName;
        keywordsPosition = allFiltered.Option;
        rootWindow = allFiltered.IgnoreRegular;
        DeleteSolution();
      }
    }

    public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
    {
      return new ViewServiceRegistryTree(urlList, cancelInitialized, userDataCollection, rootValues,
                                        keywordsPosition, rootWindow);
    }

    public override EventModuleSettingsValueEventArgs SelectAction()
    {
      var result = new FunctionEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, userDataCollection,
                                                                     rootValues, keywordsPosition, rootWindow);
      return result;
    }

    /// <summary>
    /// Sends Press then Release to every control, which toggles each one, and flips the recorded
    /// state.
    /// </summary>
    private void RemoveSymbol()
    {
      foreach (KeyValuePair<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> keyValuePair in categoryEnabled)
      {
        keyValuePair.Value.Send(SwitchValueEventArgs.Press);
        keyValuePair.Value.Send(SwitchValueEventArgs.Release);
      }
      variableCollection = !variableCollection;
    }

    /// <summary>
    /// Sends On then Release to every control and records the state as on.
    /// </summary>
    private void UncheckReference()
    {
      foreach (KeyValuePair<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> keyValuePair in categoryEnabled)
      {
        keyValuePair.Value.Send(SwitchValueEventArgs.On);
        keyValuePair.Value.Send(SwitchValueEventArgs.Release);
      }
      variableCollection = true;
    }

    /// <summary>
    /// Sends Off then Release to every control and records the state as off.
    /// </summary>
    private void UnregisterDomain()
    {
      foreach (KeyValuePair<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> keyValuePair in categoryEnabled)
      {
        keyValuePair.Value.Send(SwitchValueEventArgs.Off);
        keyValuePair.Value.Send(SwitchValueEventArgs.Release);
      }
      variableCollection = false;
    }

    /// <summary>
    /// Maps a boolean onto switching on (true) or switching off (false).
    /// </summary>
    private void RegisterQueue(bool urlList)
    {
      if(urlList) UncheckReference();
      else UnregisterDomain();
    }

    /// <summary>
    /// Examples: version 0.5 or 1.1 with None becomes Toggle; 1.2 keeps None, so DisconnectImage
    /// does nothing for it.
    /// </summary>
    public override void ExitTreeNode(int urlList, int cancelInitialized)
    {
      // Upgrade from the older settings format: when the version is at most 1.1 and no
      // option was stored (None), the target falls back to Toggle, which was the only behaviour
      // then.
      if ((urlList < 1 || (urlList == 1 && cancelInitialized <= 1)) && keywordsPosition == FunctionDestinationOption.None)
      {
        keywordsPosition = FunctionDestinationOption.Toggle;
      }
    }

    /// <summary>
    /// Serialized settings for ContextScopeRegistryTree; the function id is stored as five separate
    /// members (1 to 5) next to the display name, option and rootWindow flag.
    /// </summary>
    [ProtoContract]
    public class ViewServiceRegistryTree : GroupDictionaryRegistryTree
    {
      public ViewServiceRegistryTree() { }
      public ViewServiceRegistryTree(int urlList, int cancelInitialized, NetworkFunctionId parentVersion,
                                    string childUrl, FunctionDestinationOption userDataID, bool categoryID)
          : base(urlList, cancelInitialized)
      {
        // A null id is stored as a null name with zero parts, which CloseAssistant turns back into
        // null.
        OutputName = parentVersion == null? null : parentVersion.Name;
        OutputVersion = parentVersion == null? 0 : parentVersion.Regularity;
        OutputWrapper = parentVersion == null? 0 : parentVersion.Regular;
        OutputId = parentVersion == null? 0 : parentVersion.Index;
        OutputInstance = parentVersion == null? 0 : parentVersion.Location;
        ActiveVariable = childUrl;
        NextUri = userDataID;
        CaptionDisposed = categoryID;
      }

      /// <summary>
      /// Member numbers are wire tags; renumbering them makes previously stored settings load into
      /// the wrong fields.
      /// </summary>
      [ProtoMember(1)]
      private readonly string OutputName;
      [ProtoMember(2)]
      private readonly AssignerRegularity OutputVersion;
      [ProtoMember(3)]
      private readonly int OutputWrapper;
      [ProtoMember(4)]
      private readonly int OutputId;
      [ProtoMember(5)]
      private readonly AssignerFunctionLocation OutputInstance;
      [ProtoMember(6)]
      private readonly string ActiveVariable;
      [ProtoMember(7)]
      private readonly FunctionDestinationOption NextUri;
      [ProtoMember(8)]
      private readonly bool CaptionDisposed;

      public NetworkFunctionId CloseAssistant
      {
        get
        {
          // A null name always yields null, so an id whose Name was null comes back as no id at
          // all.
          if (OutputName == null) return null;
          return new NetworkFunctionId(OutputName, OutputVersion, OutputWrapper, OutputId, OutputInstance);
        }
      }

      public string FindPlugin
      {
        get { return ActiveVariable; }
      }

      public FunctionDestinationOption PublishForm
      {
        get { return NextUri; }
      }

      public bool CleanAddin
      {
        get { return CaptionDisposed; }
      }
    }
  }

  /// <summary>
  /// Destination that registers a GPI condition object with the console trigger registry and writes
  /// output 1 through it in response to boolean values.
  /// </summary>
  internal class ContextHelperRegistryTree : ConnectionEditorRegistryTree
  {
    /// <summary>
    /// Created and registered by DeleteSolution, then deregistered and set to null by
    /// OpenActivator; DisconnectImage writes through it, so it needs a prior DeleteSolution.
    /// </summary>
    private PRIRORA.GpiIO.ConditionEventArgsRegistryTree filterInitialized;
    private GpiOutputAction userDataInitialized;
    private bool containerCollection;
    private bool variableCollection;

    /// <summary>
    /// Defaults: Invert without the inverted flag, so the output mirrors the input.
    /// </summary>
    public ContextHelperRegistryTree(int urlList, int cancelInitialized) : base(urlList, cancelInitialized)
    {
      userDataInitialized = GpiOutputAction.Invert;
      containerCollection = false;
    }

    /// <summary>
    /// Exposes the current condition object; null before DeleteSolution or after OpenActivator.
    /// </summary>
    public override RoutingEngine.ImageTypeRegistryTree DetachDrive()
    {
      return filterInitialized;
    }

    public override void DeleteSolution()
    {
      OpenActivator();
      base.DeleteSolution();
      // The condition is keyed by cancelInitialized, and the range registered below by urlList on
      // Console1.
      filterInitialized = new PRIRORA.GpiIO.ConditionEventArgsRegistryTree(cancelInitialized, 1);
      PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.RegisterRange(new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.Console1, urlList)
                                                                      { ResolveDockingPane = new[] { filterInitialized } });
    }

    public override void OpenActivator()
    {
      if (filterInitialized != null)
      {
        // Deregisters with a new range that names the same condition object, so the registry can
        // find what DeleteSolution added.
        PRIRORA.ConsoleIO.LocalTriggerIORegistry.Instance.DeregisterRange(new PRIRORA.ConsoleIO.TriggerSlotIORange(PRIRORA.ConsoleIO.SubHostID.Console1, urlList)
                                                                          { ResolveDockingPane = new[] { filterInitialized } });
        filterInitialized = null;
      }
      base.OpenActivator();
    }

    /// <summary>
    /// Picks the output state from the action, the inverted flag (containerCollection) and the
    /// value, then writes it and remembers whether the output is on.
    /// </summary>
    protected override void DisconnectImage()
    {
      // Unknown means "no change"; cases that leave it unset write nothing.
      GpioLib.Gpo.State gpoState = GpioLib.Gpo.State.Unknown;
      if (OrderLine is BoolValueEventArgs)
      {
        bool boolValue = (OrderLine as BoolValueEventArgs).BoolValue;
        // InvertHold acts only on true. Invert gives On when the value differs from the flag, e.g.
        // flag false and value true gives On. Momentary acts only when the value differs from the
        // flag, and then toggles against the last written state.
        if (userDataInitialized == GpiOutputAction.InvertHold && boolValue)
          gpoState = containerCollection ? GpioLib.Gpo.State.InvertedOn : GpioLib.Gpo.State.InvertedOff;
        else if (userDataInitialized == GpiOutputAction.Invert)
          gpoState = (containerCollection == boolValue) ? GpioLib.Gpo.State.Off : GpioLib.Gpo.State.On;
        else if (userDataInitialized == GpiOutputAction.Momentary && containerCollection != boolValue)
          gpoState = variableCollection ? GpioLib.Gpo.State.Off : GpioLib.Gpo.State.On;
      }
      
      if (gpoState != GpioLib.Gpo.State.Unknown)
      {
        filterInitialized.SaveServer(new GpioLib.GpoCollection(new List<GpioLib.Gpo> {new GpioLib.Gpo(1, gpoState)}));
        // Only On and InvertedOn count as on; this drives the next Momentary toggle.
        variableCollection = (gpoState == GpioLib.Gpo.State.On || gpoState == GpioLib.Gpo.State.InvertedOn);
      }
    }

    /// <summary>
    /// Settings changes need no rebuild, since the registered condition depends only on urlList and
    /// cancelInitialized and the action fields are read when values arrive.
    /// </summary>
    public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree urlList,
                                     SymbolRegistryTree cancelInitialized)
    {
      var tryObjectData = urlList as EmulatorEventArgsRegistryTree;
      if (tryObjectData != null)
      {
        userDataInitialized = tryObjectData.CleanOptions;
        containerCollection = tryObjectData.UncheckSolution;
      }
    }

    /// <summary>
    /// Applies the action and inverted flag from GpiEventDestinationSettingsValueEventArgs; other
    /// types are ignored.
    /// </summary>
    public override void RegisterSymbol(EventModuleSettingsValueEventArgs urlList)
    {
      var allFiltered = urlList as GpiEventDestinationSettingsValueEventArgs;
      if (allFiltered != null)
      {
        userDataInitialized = allFiltered.Action;
        containerCollection = allFiltered.Inverted;
      }
    }

    public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
    {
      return new EmulatorEventArgsRegistryTree(urlList, cancelInitialized, userDataInitialized, containerCollection);
    }

    public override EventModuleSettingsValueEventArgs SelectAction()
    {
      var result = new GpiEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, userDataInitialized,
                                                                 containerCollection);
      return result;
    }

    /// <summary>
    /// Remapping table: Mimic becomes Invert without the flag, Momentary becomes Invert with it,
    /// Invert becomes InvertHold without it, and InvertHold keeps its action and gains the flag.
    /// </summary>
    public override void ExitTreeNode(int urlList, int cancelInitialized)
    {
      // Upgrade from the older settings format: this runs only when the version passed in is at most
      // 1.1, and it remaps the output action with its inverted flag into the current
      // pair.
      if (urlList < 1 || (urlList == 1 && cancelInitialized <= 1))
      {
        // The else-if chain applies at most one mapping, so an action that was just remapped is
        // not remapped again.
        if (userDataInitialized == GpiOutputAction.Mimic)
        {
          userDataInitialized = GpiOutputAction.Invert;
          containerCollection = false;
        }
        else if (userDataInitialized == GpiOutputAction.Momentary)
        {
          userDataInitialized = GpiOutputAction.Invert;
          containerCollection = true;
        }
        else if (userDataInitialized == GpiOutputAction.Invert)
        {
          userDataInitialized = GpiOutputAction.InvertHold;
          containerCollection = false;
        }
        else if (userDataInitialized == GpiOutputAction.InvertHold)
        {
          userDataInitialized = GpiOutputAction.InvertHold;
          containerCollection = true;
        }
      }
    }

    /// <summary>
    /// Serialized settings for ContextHelperRegistryTree: member 1 is the output action and member
    /// 2 the inverted flag.
    /// </summary>
    [ProtoContract]
    public class EmulatorEventArgsRegistryTree : GroupDictionaryRegistryTree
    {
      public EmulatorEventArgsRegistryTree() { }
      public EmulatorEventArgsRegistryTree(int urlList, int cancelInitialized, GpiOutputAction parentVersion,
                                          bool childUrl) : base(urlList, cancelInitialized)
      {
        CleanOptions = parentVersion;
        UncheckSolution = childUrl;
      }

      [ProtoMember(1)]
      public GpiOutputAction CleanOptions { get; private set; }
      
      [ProtoMember(2)]
      public bool UncheckSolution { get; private set; }
    }
  }
}
