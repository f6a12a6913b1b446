/*
 * Manages a bus group's Tone, Ident, Talkback and LocalTalkback injects and its OutputSolo
 * function. The constructor registers a dim-level function, four switch functions stored by input
 * signal, and the OutputSolo function. Non-master groups also join a static list and hook
 * DisconnectIcon to the base nodeInitialized event. Once the centre section exists, a static
 * handler caches the shared output-slot reporters, and a tone-slot change refreshes the Tone send
 * of every listed group. ListNetwork turns each input change into a connection or a level written
 * to the ProcessDictionary that DisposeMenu creates and SaveFunction releases, while
 * BuildCondition cuts or restores an input and then calls ListNetwork.
 */
namespace AudioServer {
  using System.Collections.Generic;
  using NetworkTypes = PRIRORA.NetworkTypes;
  using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
  using LedColourType = PRIRORA.NetworkTypes.LedColourType;
  using EventArgs = System.EventArgs;
  using AutoSection = PRIRORA.NetworkTypes.AutoSection;
  using ProcessingBlockUtils = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils;
  using CentreSection = PRIRORA.AudioServer.CentreSectionLib.TempestCentreSection;
  using RealValueEventArgs = PRIRORA.NetworkTypes.RealValueEventArgs;

  /// Group of buses (usually control buses) that can be cut with a switch or by SOLO logic.
  class BuilderCollection: BitmapSettings, GroupInfo, TeltanexHelper {
    /// <summary>
    /// Lookup of the reporters is deferred until the centre section is fully created, because
    /// ReplaceXmlFile reads CentreSection.TheCentreSection.
    /// </summary>
    static BuilderCollection() {
      CentreSection.CallWhenCentreSectionFullyCreated(new System.EventHandler(ReplaceXmlFile));
    }

    /// Initialises a new instance of the BuilderCollection class.
    /// <param name="nameToken">Regularity of the group</param>
    /// <param name="reasonCount">Index of the group</param>
    /// <param name="syncObjectLength">Automation section of the group</param>
    public BuilderCollection(NetworkTypes.AssignerRegularity nameToken, int reasonCount, NetworkTypes.AutoSection syncObjectLength): 
        base(nameToken, reasonCount, syncObjectLength, /* levelColour */ NetworkTypes.LedColourType.NotSet, /* hasCutAllFunction */ false, /* mitemuteMitemCutApplyToMainBus */ false) {
      // The dim level starts from currentTimerAndreasonCount; ShowControl converts its current
      // value with DBToGain while a talkback input is live.
      this.currentIdAndreasonCount = new QueueEditor("TalkbackInjectDim", nameToken, reasonCount, 0, currentTimerAndreasonCount, this);
      StoreFunction(currentIdAndreasonCount);

      ProcessContext d;
      StoreFunction(d = new ProcessContext("Talkback", nameToken, reasonCount, 0, nextUserDataAndreasonCount, this, 
          OutlineFactory.InputSignal.Talkback, /* intercancelSet */ null));

      // Each switch is stored by its input signal so the liveness helpers and BuildCondition can
      // find it; every lookup in this class expects all four keys to be present.
      childUriAndreasonCount[OutlineFactory.InputSignal.Talkback] = d;
      // The adaptor is created from the Talkback assigner's Id and not kept in a field.
      new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(d.GenericAssignerFunction.Id, "Momentary.Talkback", /* isSynchronous */ true, (string[])null);

      ProcessContext e;
      StoreFunction(e = new ProcessContext("LocalTalkback", nameToken, reasonCount, 0, generatorPositionAndreasonCount, 
          this, OutlineFactory.InputSignal.LocalTalkback, /* intercancelSet */ null));

      childUriAndreasonCount[OutlineFactory.InputSignal.LocalTalkback] = e;
      new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(e.GenericAssignerFunction.Id, "Momentary.LocalTalkback", /* isSynchronous */ true, (string[])null);

      // Tone and Ident share this IntercancelSet, built with hasCutAllFunction true, while both
      // talkback inputs pass null.
      PRIRORA.GenericFunctionLib.IntercancelSet o = new PRIRORA.GenericFunctionLib.IntercancelSet(/* hasCutAllFunction */ true);

      StoreFunction(childUriAndreasonCount[OutlineFactory.InputSignal.Tone] = new ProcessContext(
          "Tone", nameToken, reasonCount, 0, propStoreCountAndreasonCount, this, OutlineFactory.InputSignal.Tone, o));
      StoreFunction(childUriAndreasonCount[OutlineFactory.InputSignal.Ident] = new ProcessContext(
          "Ident", nameToken, reasonCount, 0, lineIDAndreasonCount, this, OutlineFactory.InputSignal.Ident, o));

      // OutputSolo uses an Orange LED; DisposeEmulator releases it and NavigateActivator is called
      // whenever the solo feed changes.
      StoreFunction(captionEnabled = new PluginDictionary("OutputSolo", nameToken, reasonCount, 0, 
          /* muteGroup */ this, /* aliases */ null, /* highPriorityKeyNames */ null, /* preferredOn */ null, /* mitemuteMitemCutApplyToMainBus */ false), 
          NetworkTypes.LedColourType.Orange);

      // Master groups are left out of the static list and get no DisconnectIcon handler, so
      // BuildReference never refreshes them.
      if (!NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(nameToken)) {
        nodeInitialized += new BitmapSettings.StoreEditor(this.DisconnectIcon);
        managerTokenAndreasonCount.Add(this);
      }
    }

    /// <summary>
    /// Inputs are indexed through OrderResource, and the count is the LocalTalkback index plus one.
    /// </summary>
    public override int NumInputs {
      get {
        return OutlineFactory.OrderResource(OutlineFactory.InputSignal.LocalTalkback) + 1;
      }
    }

    /// <summary>
    /// Typed view of the base messageList; the getter yields null if messageList holds some other
    /// type, and callers treat null as "no dictionary yet".
    /// </summary>
    private ProcessDictionary ResolveActivity {
      get {
        return messageList as ProcessDictionary;
      }

      set {
        messageList = value;
      }
    }

    /// <summary>
    /// Runs once the centre section is complete; only the tone reporter is subscribed to, so only a
    /// tone slot change triggers BuildReference. A reporter left null makes its slot lookup return
    /// SILENCE.
    /// </summary>
    private static void ReplaceXmlFile(object nameToken, EventArgs reasonCount) {
      activeContainerAndreasonCount = CentreSection.TheCentreSection.TalkbackOutputSlotReporter;
      lockTokenAndreasonCount = CentreSection.TheCentreSection.IdentOutputSlotReporter;
      activeCategoryAndreasonCount = CentreSection.TheCentreSection.ToneOutputSlotReporter;
      if (activeCategoryAndreasonCount != null) {
        activeCategoryAndreasonCount.OutputSlotsValidChanged += new System.EventHandler(BuildReference);
      }
    }

    /// <summary>
    /// Creates the group's ProcessDictionary through PublishActivity; assignment is done under
    /// cancelList like every other use of the dictionary.
    /// </summary>
    protected override void DisposeMenu() {
      lock (cancelList) {
        this.ResolveActivity = ProcessDictionary.PublishActivity(this);
      }
    }

    /// <summary>
    /// Hands the dictionary back through InsertMethod and clears it, so later updates see null and
    /// do nothing; a second call skips InsertMethod because of the null check.
    /// </summary>
    protected override void SaveFunction() {
      lock (cancelList) {
        if (ResolveActivity != null) {
          ProcessDictionary.InsertMethod(ResolveActivity);
        }

        ResolveActivity = null;
      }
    }

    /// <summary>
    /// Ident output slot from the shared reporter, or the SILENCE route while that reporter is
    /// null.
    /// </summary>
    private int CopyOutline() {
      if (lockTokenAndreasonCount == null) {
        return PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
      }
      return lockTokenAndreasonCount.OutputSlot;
    }

    /// <summary>
    /// Talkback output slot from the shared reporter, or SILENCE while that reporter is null.
    /// </summary>
    private int FindDisk() {
      if (activeContainerAndreasonCount == null) {
        return PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
      }
      return activeContainerAndreasonCount.OutputSlot;
    }

    /// <summary>
    /// The tone slot depends on the format component passed in; SearchOutline passes the group's
    /// own FormatComponent.
    /// </summary>
    private int JoinCommand(PRIRORA.AudioServer.Common.AudioUtils.FormatComponent nameToken) {
      if (activeCategoryAndreasonCount == null) {
        return PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
      }
      return activeCategoryAndreasonCount.GetOutputSlot(nameToken);
    }

    /// <summary>
    /// If the supplied bus is the main bus, releases the output solo.
    /// </summary>
    private void DisconnectIcon(BitmapSettings nameToken, int reasonCount) {
      // Only the index of Main releases the solo; any other bus index leaves it as it is.
      if (reasonCount == OutlineFactory.OrderResource(OutlineFactory.InputSignal.Main)) {
        DisposeEmulator();
      }
    }

    /// Refreshes the TONE send of every group that has TONE active, when the tone output changes.
    /// <param name="nameToken">Change supplier</param>
    /// <param name="reasonCount">Event data</param>
    static private void BuildReference(object nameToken, EventArgs reasonCount) {
      // Walks every non-master group; only groups whose Tone is on and not cut have their Tone
      // send rebuilt.
      foreach (BuilderCollection e in managerTokenAndreasonCount) {
        if (e.BuildQueue()) {
          e.ListNetwork(OutlineFactory.InputSignal.Tone);
        }
      }
    }
    ///<summary>Reports which input currently feeds the group: Tone, Ident, or Main if neither is active.</summary>
    public OutlineFactory.InputSignal AddMenu() {
      // Tone wins over Ident when both are live, and a cut input counts as inactive; for example
      // Tone on but cut and Ident on gives Ident.
      return BuildQueue()? OutlineFactory.InputSignal.Tone:
          DisconnectToolbar()? OutlineFactory.InputSignal.Ident: OutlineFactory.InputSignal.Main;
    }

    private bool BuildQueue() {
      // An input is live only when its switch is on and it is absent from the cut set; the next
      // three helpers apply the same test to Ident, Talkback and LocalTalkback.
      return childUriAndreasonCount[OutlineFactory.InputSignal.Tone].CurrentBoolValue.BoolValue && !wrapperCountAndreasonCount.Contains(OutlineFactory.InputSignal.Tone);
    }

    private bool DisconnectToolbar() {
      return childUriAndreasonCount[OutlineFactory.InputSignal.Ident].CurrentBoolValue.BoolValue && !wrapperCountAndreasonCount.Contains(OutlineFactory.InputSignal.Ident);
    }

    private bool SearchEditor() {
      return childUriAndreasonCount[OutlineFactory.InputSignal.Talkback].CurrentBoolValue.BoolValue && !wrapperCountAndreasonCount.Contains(OutlineFactory.InputSignal.Talkback);
    }

    private bool AllocateCondition() {
      return childUriAndreasonCount[OutlineFactory.InputSignal.LocalTalkback].CurrentBoolValue.BoolValue && !wrapperCountAndreasonCount.Contains(OutlineFactory.InputSignal.LocalTalkback);
    }

    private bool RebuildAssembly() {
      return SearchEditor() || AllocateCondition();
    }

    /// <summary>
    /// While either talkback input is live the inject gain is the dim level converted from dB,
    /// otherwise it is unity gain 1.0.
    /// </summary>
    private double ShowControl() {
      return RebuildAssembly() ? ProcessingBlockUtils.DBToGain(currentIdAndreasonCount.CurrentRealValue.RealValue) : 1.0;
    }

    /// <summary>
    /// Writes that gain into SaveAddin; does nothing while no dictionary exists.
    /// </summary>
    private void ResolveTreeNode() {
      lock (cancelList) {
        if (ResolveActivity != null) {
          ResolveActivity.SaveAddin = ShowControl();
        }
      }
    }

    private void ReduceMenuItem() {
      lock (cancelList) {
        if (ResolveActivity != null) {
          // The Talkback level is written as 1.0 while Talkback is live and 0.0 otherwise.
          double db = SearchEditor() ? 1.0 : 0.0;
          ResolveActivity.CleanDatabase = db;
        }
      }
    }

    private void SelectAction() {
      lock (cancelList) {
        if (ResolveActivity != null) {
          // The LocalTalkback level uses the same 1.0 or 0.0 rule, written to ChangeGroup.
          double db = AllocateCondition() ? 1.0 : 0.0;
          ResolveActivity.ChangeGroup = db;
        }
      }
    }

    private void SearchOutline() {
      // Connects the tone slot, or SILENCE when there is no reporter, to the Tone input index.
      int connection = JoinCommand(FormatComponent);
      ToggleConnection(connection, OutlineFactory.OrderResource(OutlineFactory.InputSignal.Tone));
    }

    private void FormatDeployment() {
      // Connects the Ident slot, or SILENCE, to the Ident input index.
      int connection = CopyOutline();
      ToggleConnection(connection, OutlineFactory.OrderResource(OutlineFactory.InputSignal.Ident));
    }

    private void DisconnectStore() {
      // Connects the talkback slot, or SILENCE, to the Talkback input index.
      int connection = FindDisk();
      ToggleConnection(connection, OutlineFactory.OrderResource(OutlineFactory.InputSignal.Talkback));
    }

    /// <summary>
    /// Run after every Tone or Ident change, whether or not a connection was made.
    /// </summary>
    private void DeleteTeltanex() {
      lock (cancelList) {
        if (ResolveActivity != null) {
          ResolveActivity.PrintTemplate();
        }
      }
    }
    /// Sets the audio for a Tone, Ident, Talkback or LocalTalkback input.
    ///
    /// <param name="nameToken">The type of input.  Includes Tone, Ident, Talkback or LocalTalkback, but no others.</param>
    public void ListNetwork(OutlineFactory.InputSignal nameToken) {
      // Does nothing while no dictionary exists. A connection is made only while the input is
      // live; when it is off or cut the connection is skipped but the follow-up update still runs.
      if (ResolveActivity != null) {
        switch(nameToken) {
        case OutlineFactory.InputSignal.Tone: {
            if (BuildQueue()) {
              SearchOutline();
            }

            DeleteTeltanex();
            break;
          }

        case OutlineFactory.InputSignal.Ident: {
            if (DisconnectToolbar()) {
              FormatDeployment();
            }

            DeleteTeltanex();
            break;
          }

        case OutlineFactory.InputSignal.Talkback:
        case OutlineFactory.InputSignal.LocalTalkback: {
            // The gain is refreshed first for both talkback inputs, since it depends on either of
            // them being live; only the changed input's own level is written afterwards.
            ResolveTreeNode();
            if (nameToken == OutlineFactory.InputSignal.Talkback) {
              // Only Talkback has a reporter slot to connect; LocalTalkback only sets its level.
              if (SearchEditor()) {
                DisconnectStore();
              }
              ReduceMenuItem();
            } else {
              SelectAction();
            }
            break;
          }

        default:
          // Any other signal triggers the assertion and is then dropped, and the release of the
          // solo below is also skipped.
          PRIRORA.UtilsLib.PriroraAssert.Assert(false, "UpdateOutputInjects: no handler for " + nameToken.ToString());
          break;
        }

        // Tone and Ident changes release the output solo through DisposeEmulator.
        if ((nameToken == OutlineFactory.InputSignal.Ident) || (nameToken == OutlineFactory.InputSignal.Tone)) {
          DisposeEmulator();
        }
      }
    }

    /// Refreshes the talkback inject gain while a talkback input is active.
    public void ExitPath() {
      // When no talkback is live, the gain keeps the unity value ResolveTreeNode last wrote.
      if (RebuildAssembly()) {
        this.ResolveTreeNode();
      }
    }

    /// <summary>
    /// Does nothing when the cut state is already as requested. Cutting adds the input to the set,
    /// invalidates its switch and forces it off if it was on; restoring removes and revalidates but
    /// leaves the switch off. Example: cutting Tone while it is on adds Tone, sets the switch
    /// False, and ListNetwork(Tone) then sees BuildQueue false and skips the connection.
    /// </summary>
    private void BuildCondition(OutlineFactory.InputSignal nameToken, bool reasonCount) {
      if (wrapperCountAndreasonCount.Contains(nameToken) != reasonCount) {
        if (reasonCount) {
          wrapperCountAndreasonCount.Add(nameToken);
        } else {
          wrapperCountAndreasonCount.Remove(nameToken);
        }

          ProcessContext m = childUriAndreasonCount[nameToken];
        m.GenericAssignerFunction.SetValidity(!reasonCount);
        if (reasonCount && m.CurrentBoolValue.BoolValue) {
          m.SetValue((NetworkTypes.ValueEventArgs)NetworkTypes.BoolValueEventArgs.False, /* isFromAssigner */ false, /* origin */ 0);
        }
        // Called after the set is updated so the liveness helpers see the new cut state.
        ListNetwork(nameToken);
      }
    }
    /// <summary>
    /// Cuts or restores TONE.
    /// <param name="nameToken">Whether to Cut TONE.</param>
    /// </summary>
    public void GenerateContext(bool nameToken) {
      BuildCondition(OutlineFactory.InputSignal.Tone, nameToken);
    }
    /// <summary>
    /// Cuts or restores IDENT.
    /// <param name="nameToken">Whether to Cut IDENT.</param>
    /// </summary>
    public void AttachTreeNode(bool nameToken) {
      BuildCondition(OutlineFactory.InputSignal.Ident, nameToken);
    }
    /// <summary>
    /// Cuts or restores TALKBACK and LocalTalkback sends.
    /// <param name="nameToken">Whether to Cut TB.</param>
    /// </summary>
    public void ClearTeltanex(bool nameToken) {
      BuildCondition(OutlineFactory.InputSignal.Talkback, (bool)nameToken);
      BuildCondition(OutlineFactory.InputSignal.LocalTalkback, (bool)nameToken);
    }

    /// <summary>
    /// Stores which solo bus this group feeds, then calls NavigateActivator on OutputSolo;
    /// OrderDeployment tests buses against this stored feed.
    /// </summary>
    void GroupInfo.FormatPath(PRIRORA.NetworkTypes.SoloBusToFeed nameToken) {
      lineToken = nameToken;
      captionEnabled.NavigateActivator();
    }

    bool TeltanexHelper.OrderDeployment(PRIRORA.NetworkTypes.AssignerRegularity nameToken, int reasonCount) {
      // Uses the stored feed, which starts as SoloBusNone until FormatPath sets it.
      return PRIRORA.NetworkTypes.SoloFeedHelpers.FeedsSoloBus(lineToken, nameToken, reasonCount);
    }

    /// <summary>
    /// Chooses the same input as AddMenu and asks ExitComponent for an id at that input's index;
    /// the result is null when no dictionary exists or ExitComponent returns false.
    /// </summary>
    int? TeltanexHelper.QuoteConfig() {
      int? qbId = null;
      if (ResolveActivity != null) {
        OutlineFactory.InputSignal p = BuildQueue()? OutlineFactory.InputSignal.Tone:
          DisconnectToolbar()? OutlineFactory.InputSignal.Ident: OutlineFactory.InputSignal.Main;
        int listId;
        if (this.ExitComponent(out listId, OutlineFactory.OrderResource(p))) {
          qbId = listId;
        }
      }
      return qbId;
    }

    void TeltanexHelper.AllocateBuilder() {
      this.captionEnabled.NavigateActivator();
    }

    /// <summary>
    /// This group supplies no panner gains, so the result is always null.
    /// </summary>
    PRIRORA.AudioServer.Common.AudioUtils.IPannerGains TeltanexHelper.NavigateMemory() {
      return null;
    }

    /// <summary>
    /// Calls PublishConnection(false) on the OutputSolo function.
    /// </summary>
    private void DisposeEmulator() {
      captionEnabled.PublishConnection(false);
    }

    PRIRORA.AudioServer.Common.AudioUtils.FormatComponent TeltanexHelper.CleanEditor {
      get {
        return FormatComponent;
      }
    }

    private readonly QueueEditor currentIdAndreasonCount;
    /// <summary>
    /// Switch functions for the four injects, filled by the constructor.
    /// </summary>
    private readonly Dictionary<OutlineFactory.InputSignal, ProcessContext> childUriAndreasonCount = new Dictionary<OutlineFactory.InputSignal, ProcessContext>();
    private readonly PluginDictionary captionEnabled;
    /// <summary>
    /// Inputs currently cut; an input in this set counts as inactive even while its switch is on.
    /// </summary>
    private readonly HashSet<OutlineFactory.InputSignal> wrapperCountAndreasonCount = new HashSet<OutlineFactory.InputSignal>();
    private NetworkTypes.SoloBusToFeed lineToken = NetworkTypes.SoloBusToFeed.SoloBusNone;

    /// <summary>
    /// Shared initial value for the dim-level function.
    /// </summary>
    private static readonly PRIRORA.NetworkTypes.RealValueEventArgs currentTimerAndreasonCount = new PRIRORA.NetworkTypes.RealValueEventArgs(-10000.0);
    /// <summary>
    /// Alias names for the Talkback switch; the next three arrays hold the aliases for
    /// LocalTalkback, Tone and Ident.
    /// </summary>
    private static readonly string[] nextUserDataAndreasonCount = new string[]{
        "TB", "Talkback"
      };

    private static readonly string[] generatorPositionAndreasonCount = new string[]{
        "LcTB", "Local TB", "Local Talkback"
      };

    private static readonly string[] propStoreCountAndreasonCount = new string[]{
        "Tone"
      };

    private static readonly string[] lineIDAndreasonCount = new string[]{
        "Id", "Ident"
      };

    /// <summary>
    /// Non-master groups, added in the constructor and walked by BuildReference.
    /// </summary>
    private static readonly List<BuilderCollection> managerTokenAndreasonCount = new List<BuilderCollection>();
    /// <summary>
    /// The three reporters are set by ReplaceXmlFile and stay null until it runs.
    /// </summary>
    private static MonoSignalOutputSlotReporter activeContainerAndreasonCount;
    private static MonoSignalOutputSlotReporter lockTokenAndreasonCount;
    private static ToneOutputSlotReporter activeCategoryAndreasonCount;
  }
}
