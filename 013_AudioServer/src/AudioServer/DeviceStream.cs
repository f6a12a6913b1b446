using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ProtoBuf;

using PRIRORA.AudioServer.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace AudioServer
{
  /// <summary>
  /// Holds automation data that has not yet been committed to a MixPass.
  /// </summary>
  internal class DeviceStream
  {
    #region Public Events

    /// <summary>
    /// Event fired when the <see cref="DeviceStream.BuildMethod" /> value has changed.
    /// </summary>
    public event EventHandler currentTimer;

    /// <summary>
    /// Gets a value indicating whether is dirty.
    /// </summary>
    /// <value><c>true</c> if this automation is dirty; otherwise, <c>false</c>.</value>
    [ProtoIgnore]
    public bool BuildMethod
    {
      get
      {
        return this.isDirty;
      }

      set
      {
        // The change event fires only on a real transition, so setting the same value twice raises
        // it once.
        if (value != this.isDirty)
        {
          this.isDirty = value;
          this.OnDirtyChanged();
        }
      }
    }

    /// <summary>
    /// Sets the value for the provided Automated Item, this will take priority over any other loaded pending data
    /// until such time as <see cref="DetachDirectory"/> is called.  
    /// </summary>
    /// <param name="stream">The Automated Item.</param>
    /// <param name="pendingData">The new pending data value.</param>
    internal void EditTextFile(AutomatedEntity stream, BookmarkStream pendingData)
    {
      // Writing replaces any earlier value for the same entity, so the last call wins.
      lock (this.pendingData)
      {
        this.pendingData[stream] = pendingData;
      }

      // Both flags are set outside the lock, after the entry is stored.
      this.BuildMethod = true;
      this.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Detaches all curent pending data, returning it as a dictionary.
    /// </summary>
    /// <returns>Dictionary all of the current pending data.</returns>
    internal Dictionary<AutomatedEntity, BookmarkStream> DetachDirectory()
    {
      // The entries are copied into a new dictionary and cleared under the lock, so the caller owns
      // the returned map alone and later writes go to the held one.
      Dictionary<AutomatedEntity, BookmarkStream> Result;
      lock (this.pendingData)
      {
        Result = new Dictionary<AutomatedEntity, BookmarkStream>(this.pendingData);
        this.pendingData.Clear();
      }

      this.BuildMethod = false;
      // Each entity detached here has its own pending state reset, after the flag is cleared.
      foreach (var automationItem in Result)
      {
        automationItem.Key.ResetPendingData();
      }

      // Detaching counts as an unsaved change even when nothing was held.
      this.hasUnsavedChanges = true;

      return Result;
    }

    /// <summary>
    /// Turns the contents of the data  into array.
    /// </summary>
    /// <returns>Array of the current pending data</returns>
    internal IReadOnlyList<AutomatedEntity> SaveAssembly()
    {
      AutomatedEntity[] process;
      // The keys are copied under the lock, so the caller gets a snapshot that later writes cannot
      // change.
      lock (this.pendingData)
      {
process = this.pendingData.Keys.ToArray();
      }

      return process;
    }

    /// <summary>
    /// Closes the Automated Objects data, returning it to its default / unknown state.
    /// Subsequent calls to <see cref="CloseAssistant"/> will be ignored until new data
    /// is applied to it.
    /// </summary>
    /// <param name="stream">The Automated Object.</param>
    internal void CloseAssistant(AutomatedEntity stream)
    {
      bool remainingData;
      bool removed;
      lock (this.pendingData)
      {
removed = this.pendingData.Remove(stream);
remainingData = this.pendingData.Count > 0;
      }

      // The flag is cleared whenever the map is empty, even when the entity was not found.
      if (!remainingData)
      {
        this.BuildMethod = false;
      }

      // Resetting the entity and marking unsaved happen only when an entry was really removed, so
      // a repeat call is a no-op.
      if (removed)
      {
        stream.ResetPendingData();
        this.hasUnsavedChanges = true;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets a MixPass name for the loaded pending data.
    /// </summary>
    /// <param name="name">The name of the MixPass the loaded pending data belongs to.</param>
    /// <param name="instanceTime">The instance time.</param>
    /// <returns>The new MixPass name</returns>
    private string GetMixPassName(string name, System.DateTime instanceTime)
    {
      // Builds "Recovered:"name"+Pending " followed by the time in the current culture's format.
      return "Recovered:\"" + name + "\"+Pending " + instanceTime.ToString();
    }

    /// <summary>
    /// Converts the automation data to a new MixPass and stores it in the MixPass store.
    /// </summary>
    /// <param name="pendingData">The pending data.</param>
    /// <param name="currentMixPass">The current MixPass.</param>
    /// <param name="pendingHandlerMap">The pending handler assignment map.</param>
    /// <param name="pendingHandlerEnabled">The pending whether the handlers for each Node are enabled.</param>
    /// <param name="pendingPassStartFrame">The pass start frame.</param>
    /// <param name="endFrames">The end frames.</param>
    /// <param name="framePeriodInNanoSeconds">The periodic frame time in nanosecond</param>
    /// <param name="passStart">The pass start.</param>
    private void ProcessLoadedPendingData(
      IReadOnlyDictionary<AutomatedEntity, BookmarkStream> pendingData,
      ControlTree currentMixPass,
      IReadOnlyDictionary<AutoBlock, AutomationMode> pendingHandlerMap,
      IReadOnlyDictionary<AssignerRegularity, bool[]> pendingHandlerEnabled,
      int? pendingPassStartFrame,
      int? endFrames,
      int framePeriodInNanoSeconds,
      System.DateTime passStart)
    {
      // The checks run in order: no data, then no current pass, then no start frame; each one
      // traces and returns without building a pass.
      if (pendingData == null || pendingData.Count == 0)
      {
        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessLoadedPendingData found no pending values to process.");
        return;
      }

      if (currentMixPass == null)
      {
        TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessLoadedPendingData has pending data, but no Current MixPass.");
        return;
      }

      if (!pendingPassStartFrame.HasValue)
      {
        TraceSource.TraceEvent(TraceEventType.Information, 0, "ProcessLoadedPendingData has pending data, but no Pass Start Time.");
        return;
      }

      PriroraAssert.Assert(pendingHandlerMap != null);

      var pendingDataItemsToRemove = new List<AutomatedEntity>();

      // Entities whose tournament index is -1 are gathered and passed to the tournament's detach
      // call before the new pass is built.
      foreach (var item in pendingData.Keys)
      {
        if (item.TournamentIndex == -1)
        {
          pendingDataItemsToRemove.Add(item);
        }
      }

      {
        int textId;
        this.automationSystem.Tournament.DetachDirectory(pendingDataItemsToRemove, out textId);

        // The new pass is named from the current pass name and the time the pass was taken, not
        // the current time.
        var newMixPassName = this.GetMixPassName(currentMixPass.MixPassName, passStart);
        var newMixPass = this.mixPassBuilder.ShowNetwork(
          currentMixPass,
          pendingData,
          pendingPassStartFrame.Value,
          framePeriodInNanoSeconds,
          endFrames,
          pendingHandlerMap,
          newMixPassName);
        this.automationSystem.MixPassStore.BuildSelection(newMixPass, pendingHandlerMap, pendingHandlerEnabled);

        TraceSource.TraceEvent(
          TraceEventType.Information,
          0,
          "ProcessLoadedPendingData combined loaded pending values for {0} stream(s) with '{1}' to make MixPass '{2}'.",
          pendingData.Count,
          currentMixPass.MixPassName,
          newMixPassName);
      }
    }

    #endregion

    #region publics

    /// <summary>
    /// Determines whether this pending data has any with pending changes to be processed.
    /// </summary>
    /// <returns><c>true</c> if this instance store data; otherwise, <c>false</c>.</returns>
    internal bool SelectAddin()
    {
      // True if this manager or any pending data still holds changes not yet committed.
      return this.hasUnsavedChanges || BookmarkStream.AnyUnsavedPendingData;
    }

    /// <summary>
    /// Marks all current pending data as committed.
    /// </summary>
    internal void CopyControl()
    {
      // Clears this manager's flag and the shared one on the pending data together.
      this.hasUnsavedChanges = false;
      BookmarkStream.ReduceOptions();
    }

    /// <summary>
    /// Processes the the memento returned by <see cref="DeviceStream.UpdateToolbar"/>, converting
    /// to the take current pending data with the specified arguments.
    /// </summary>
    /// <param name="memento">The memento, see <see cref="DeviceStream.UpdateToolbar"/>.</param>
    /// <param name="currentMixPass">The current MixPass.</param>
    internal void RemovePlugin(MenuOptions memento, ControlTree currentMixPass)
    {
      if (memento == null)
      {
// A null memento throws at once rather than being treated as empty data.
throw new System.NullReferenceException("PendingDataManager: Memento is null.");
      }

      // Memento entries are resolved back to live entities first; entries that no longer resolve
      // are dropped.
      this.ProcessLoadedPendingData(ChangeVector(memento), currentMixPass, memento.LoadConnection, memento.SplitPackage, memento.UpdateMethod, memento.CloneCondition, memento.FindComponent, memento.SortDevice);
    }

    /// <summary>
    /// Discards all current pending data.
    /// </summary>
    internal void BuildSelection()
    {
      this.DetachDirectory();
    }
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceStream" /> class.
    /// </summary>
    /// <param name="automationSystem">The automation system.</param>
    public DeviceStream(AutomationSystem automationSystem)
    {
this.automationSystem = automationSystem;
// Each manager has its own builder for mix passes.
mixPassBuilder = new RegistryAttribute();
    }

    #region Private Static Methods

    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("PendingDataManager", System.Diagnostics.SourceLevels.Information);
    #endregion

    #region Methods

    /// <summary>
    /// Called when the pending data has changed, see <see cref="DeviceStream.BuildMethod "/>.
    /// </summary>
    private void OnDirtyChanged()
    {
      // Subscribers are read once, so removing a handler during the call does not cause a null
      // dereference.
      this.currentTimer?.Invoke(this, System.EventArgs.Empty);
    }
    #endregion

    #region Fields

    private readonly AutomationSystem automationSystem;

    private readonly RegistryAttribute mixPassBuilder;

    /// <summary>
    /// Whether the pending data has changed since it was last committed.
    /// </summary>
    private bool hasUnsavedChanges;
    /// <summary>
    /// Whether any pending data is currently held.
    /// </summary>
    private bool isDirty;

    /// <summary>
    /// The pending automation for each MixPass input
    /// </summary>
    private Dictionary<AutomatedEntity, BookmarkStream> pendingData = new Dictionary<AutomatedEntity, BookmarkStream>();
    #endregion

    /// <summary>
    /// A collection of state that would have been required to perdict the current
    /// AutomatedItem state if the AudioServer had remained open.
    /// </summary>
    [ProtoContractAttribute]
    public class MenuOptions : ProjectMemento
    {
      #region Private Fields

      /// <summary>
      /// A list of <see cref="FunctionId"/>s with their <see cref="BookmarkStream.NodeDictionary"/>.
      /// </summary>
      [ProtoMemberAttribute(1)]
      private readonly List<System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>> nextValues;

      /// <summary>
      /// A map of <see cref="AutoBlock"/>s and thier <see cref="AutomationMode"/>.
      /// </summary>
      [ProtoMemberAttribute(2)]
      private readonly Dictionary<AutoBlock, AutomationMode> handlerLength;

      /// <summary>
      /// The start frame of the automation pass.
      /// </summary>
      [ProtoMemberAttribute(3)]
      private int? messageInstance;

      /// <summary>
      /// The end frame of the automation pass.
      /// </summary>
      [ProtoMemberAttribute(4)]
      private int? lastSession;

      /// <summary>
      /// The frame rate of when the automation pass was taken.
      /// </summary>
      [ProtoMemberAttribute(5)]
      private int parentCaption;

      /// <summary>
      /// The start time of the automation pass.
      /// </summary>
      [ProtoMemberAttribute(6)]
      private System.DateTime activeFont;

      /// <summary>
      /// A map containing states about whether the assigner groups for each <see cref="AutoBlock"/> are enabled.
      /// </summary>
      [ProtoMemberAttribute(7)]
      private Dictionary<AssignerRegularity, bool[]> outputEnabled;
      #endregion

      #region Constructors and Destructor

      /// <summary>
      /// Initializes a new instance of the <see cref="MenuOptions"/> class.
      /// </summary>
      /// <param name="pendingData">The pending data.</param>
      /// <param name="pendingHandlerMap">The pending handler assignment map.</param>
      /// <param name="pendingHandlerEnabled">The pending whether the handlers for each Node are enabled.</param>
      /// <param name="startFrame">The start frame.</param>
      /// <param name="endFrame">The end frame.</param>
      /// <param name="framePeriodInNanoSeconds">The frame period in nano seconds.</param>
      /// <param name="passStart">The pass start.</param>
      public MenuOptions(List<System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>> pendingData, Dictionary<AutoBlock, AutomationMode> pendingHandlerMap, Dictionary<AssignerRegularity, bool[]> pendingHandlerEnabled, int? startFrame, int? endFrame, int framePeriodInNanoSeconds, System.DateTime passStart)
      {
nextValues = pendingData;
handlerLength = pendingHandlerMap;
outputEnabled = pendingHandlerEnabled;
messageInstance = startFrame;
lastSession = endFrame;
parentCaption = framePeriodInNanoSeconds;
activeFont = passStart;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="MenuOptions"/> class.
      /// </summary>
      /// <remarks>
      /// This ctor is for ProtoBuf serialisation, an no other use is recomended.
      /// </remarks>
      public MenuOptions()
      {
nextValues = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>>();
handlerLength = new Dictionary<AutoBlock, AutomationMode>();
outputEnabled = new Dictionary<AssignerRegularity, bool[]>();
// A fixed marker value is used for the frame period when no other value is set.
parentCaption = -0x40000000;
activeFont = System.DateTime.MinValue;
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets the automation items. Which each of the <see cref="AutomatedEntity.GetFunctionId()"/> and its corresponding <see cref="BookmarkStream.NodeDictionary"/>.
      /// </summary>
      /// <value>The automation items.</value>
      public List<System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>> ProcessComponent
      {
        get
        {
          return this.nextValues;
        }
      }

      /// <summary>
      /// Gets the pending data handler map.
      /// </summary>
      /// <value>The pending data handler map.</value>
      public IReadOnlyDictionary<AutoBlock, AutomationMode> LoadConnection
      {
        get
        {
          return this.handlerLength;
        }
      }

      /// <summary>
      /// Gets the start frame of the automation pass.
      /// </summary>
      /// <value>The start frame of the automation pass.</value>
      public int? UpdateMethod
      {
        get
        {
          return this.messageInstance;
        }
      }

      /// <summary>
      /// Gets the end frame of the automation pass.
      /// </summary>
      /// <value>The end frame of the automation pass.</value>
      public int? CloneCondition
      {
        get
        {
          return this.lastSession;
        }
      }

      /// <summary>
      /// Gets the global frame rate limit in nanoseconds per frame.
      /// </summary>
      /// <value>The global frame rate limit in nanoseconds per frame.</value>
      public int FindComponent
      {
        get
        {
          return this.parentCaption;
        }
      }

      /// <summary>
      /// Gets the automation start time.
      /// </summary>
      /// <value>The automation start time.</value>
      public System.DateTime SortDevice
      {
        get
        {
          return this.activeFont;
        }
      }

      /// <summary>
      /// Gets the pending data handler enabled map.
      /// </summary>
      /// <value>The pending data handler enabled map.</value>
      public IReadOnlyDictionary<AssignerRegularity, bool[]> SplitPackage
      {
        get
        {
          return this.outputEnabled;
        }
      }
      #endregion
    }

    /// <summary>
    /// Creates a memento object that can be accepted by <see cref="RemovePlugin"/>.
    /// </summary>
    /// <returns>An instance of <see cref="MenuOptions"/>.</returns>
    public MenuOptions UpdateToolbar()
    {
      Dictionary<AutomatedEntity, BookmarkStream> automationData;
      lock (this.pendingData)
      {
        // The map is copied under the lock, so the slower conversion below runs without holding
        // it.
        automationData = new Dictionary<AutomatedEntity, BookmarkStream>(this.pendingData);
      }

      var automationItems = new List<System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>>(automationData.Count);
      foreach (var thing in automationData)
      {
        automationItems.Add(new System.Collections.Generic.KeyValuePair<FunctionId, BookmarkStream.NodeDictionary>(thing.Key.GetFunctionId(), thing.Value.DisconnectPackage()));
      }

      AutomationSystem system = this.automationSystem;
      // The arguments follow the constructor order: handler map, enabled map, start frame, end
      // frame, frame period, then the current time as the pass start.
      return new MenuOptions(automationItems, system.AutomationModeManager.ResolveOutline(), EmulatorSite.FindPane(), system.AutomationPlayer.CopyControl, this.automationSystem.SectionStartFrameCount, this.automationSystem.CurrentFrameCount, System.DateTime.Now);
    }

    /// <summary>
    /// Builds a dictionary from the automation items taken from a Memento.
    /// </summary>
    /// <param name="memento">The memento.</param>
    /// <returns>A dictionary built from the Memento.</returns>
    public static Dictionary<AutomatedEntity, BookmarkStream> ChangeVector(MenuOptions memento)
    {
      var items = memento.ProcessComponent;
      var result = new Dictionary<AutomatedEntity, BookmarkStream>(items.Count);
      foreach (var automationItem in items)
      {
        FunctionId itemId = automationItem.Key;
        BookmarkStream.NodeDictionary itemContents = automationItem.Value;

        string error;
        // The lookup may fail for an entity that no longer exists; that entry is traced and
        // skipped rather than raising an error.
        AutomatedEntity item = StubAttribute.SearchActivity(itemId, out error);
        if (item == null)
        {
          TraceSource.TraceEvent(TraceEventType.Verbose, 0, "BuildPendingDataFromMemento failed to find AutomatedEntity for {0}: {1}.", itemId, error);
        }
        else
        {
          // Add throws on a duplicate key, so two entries that resolve to the same entity would
          // abort the rebuild.
          result.Add(item, BookmarkStream.SelectAddin(itemContents, null));
        }
      }

      return result;
    }
  }
}
