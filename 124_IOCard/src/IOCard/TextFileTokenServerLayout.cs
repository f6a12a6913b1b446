namespace PRIRORA.IOCard
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.IODevice;
  using PRIRORA.IODevice.Memory;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.Severity;
  using PRIRORA.UtilsLib;

  using Utils;

  /// <summary>
  ///   <para>
  ///     The xml file rate server layout.
  ///   </para>
  /// </summary>
  public sealed class TextFileTokenServerLayout : ClientSetServerLayout, BookmarkTreeServerLayout
  {
    /// <summary>
    ///   <para>
    ///     The card.
    ///   </para>
    /// </summary>
    private readonly PartitionAttributeServerLayout lastTimer;
    /// <summary>
    ///   <para>
    ///     The OBJ_card custom id.
    ///   </para>
    /// </summary>
    private int reasonMap;

    /// <summary>
    ///   <para>
    ///     The ob js remove.
    ///   </para>
    /// </summary>
    private EventHandler initializedHandler;

    /// <summary>
    ///   <para>
    ///     The card io address.
    ///   </para>
    /// </summary>
    private ushort previousLine;

    /// <summary>
    ///   <para>
    ///     The card icon.
    ///   </para>
    /// </summary>
    private OptionsLoaderServerLayout syncObjectID;

    /// <summary>
    ///   <para>
    ///     The _OBJ_adcs.
    ///   </para>
    /// </summary>
    private IEnumerable<DatabaseAttributeServerLayout> nameInstance;

    /// <summary>
    ///   <para>
    ///     The _OBJ_dacs.
    ///   </para>
    /// </summary>
    private IEnumerable<GroupInvokerServerLayout> timerCache;

    /// <summary>
    ///   <para>
    ///     The _OBJ_ai_problems.
    ///   </para>
    /// </summary>
    private IEnumerable<ServerInfoServerLayout> childWrapper;

    /// <summary>
    ///   <para>
    ///     The _OBJ_ao_problems.
    ///   </para>
    /// </summary>
    private IEnumerable<StubLayoutServerLayout> nextLine;

    /// <summary>
    ///   <para>
    ///     The OBJ_test mode reg.
    ///   </para>
    /// </summary>
    private TreeNodeTypeServerLayout rootColor;

    /// <summary>
    ///   <para>
    ///     The _OBJ_registers.
    ///   </para>
    /// </summary>
    private readonly Dictionary<uint, DirectoryCollectionServerLayout> firstNames = new Dictionary<uint, DirectoryCollectionServerLayout>();

    /// <summary>
    ///   <para>
    ///     The _OBJ_custom icons.
    ///   </para>
    /// </summary>
    private readonly List<MenuContextServerLayout> rootValues = new List<MenuContextServerLayout>(16);

    /// <summary>
    ///   <para>
    ///     The cps.
    ///   </para>
    /// </summary>
    private readonly List<MenuContextServerLayout> handlerHandle = new List<MenuContextServerLayout>(16);

    /// <summary>
    /// <para>Initializes a new instance of the <see cref="TextFileTokenServerLayout"/> server layout.</para>
    /// </summary>
    /// <param name="nextPropStore">
    /// <para>The card.</para>
    /// </param>
    /// <param name="syncObjectCache">
    /// <para>The OBJ_rel addr.</para>
    /// </param>
    /// <param name="activeManager">
    /// <para>The io addr.</para>
    /// </param>
    /// <param name="wrapperDisposed">
    /// <para>The cfg.</para>
    /// </param>
    public TextFileTokenServerLayout(PartitionAttributeServerLayout nextPropStore, ushort syncObjectCache, ushort activeManager, OptionsLoaderServerLayout wrapperDisposed)
    {
      this.lastTimer = nextPropStore;
      this.GlobalIndex = syncObjectCache;
      this.AddressInHostMemory = activeManager;
      this.IOCardConfiguration = wrapperDisposed;
      // The test mode register sits at a fixed offset of 49 from the card's I/O address. For
      // example, an I/O address of 100 places it at 149. The uint sum cannot overflow, because a
      // ushort plus 49 fits.
      this.TestModeWord = new TreeNodeTypeServerLayout(nextPropStore, activeManager + 49u, 0);
      // The test mode register is put into the register table first. If ToggleGroup later adds a
      // register with the same key, Dictionary.Add throws.
      this.firstNames.Add(this.TestModeWord.FreePlugin, this.TestModeWord);
    }

    /// <summary>
    ///   <para>
    ///     Gets the trace.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_trace.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The OBJ_trace.
    ///   </para>
    /// </value>
    public override SeverityTraceSource Trace
    {
      get
      {
        PartitionAttributeServerLayout card = this.lastTimer;
        // This gives null, not an exception, when there is no card. Callers such as
        // HandleIsActiveChanged use the result without a null check.
        return null == card ? null : card.Trace;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_rel list card.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_rel list card.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The OBJ_rel list card.
    ///   </para>
    /// </value>
    public PartitionAttributeServerLayout CheckReference
    {
      get
      {
        return this.lastTimer;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the io addr.
    ///   </para>
    ///   <para>
    ///     A description of the io addr.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The :OBJ_io addr.
    ///   </para>
    /// </value>
    public ushort AddressInHostMemory
    {
      get
      {
        return this.previousLine;
      }

      private set
      {
        this.previousLine = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the cfg.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_cfg.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The OBJ_cfg.
    ///   </para>
    /// </value>
    public OptionsLoaderServerLayout IOCardConfiguration
    {
      get
      {
        return this.syncObjectID;
      }

      set
      {
        this.syncObjectID = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the card id.
    ///   </para>
    ///   <para>
    ///     A description of the card id.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The card id.
    ///   </para>
    /// </value>
    public int FirmwareVersion
    {
      get
      {
        return this.reasonMap;
      }

      set
      {
        // Setting the same value again does nothing, so the initialized event fires only on a real
        // change.
        if (this.reasonMap == value)
        {
          return;
        }

        this.reasonMap = value;
        // The field is updated before the event fires, so handlers read the new value.
        this.BuildGroup();
      }
    }

    /// <summary><para>Gets the cpus.</para><para>A description of the cpus.</para></summary>
    /// <value><para>The cps.</para></value>
    public IEnumerable<MenuContextServerLayout> ListToolbox
    {
      get
      {
        return this.rootValues;
      }
    }

    /// <summary><para>Gets the phs servieds.</para><para>A description of the phs servieds.</para></summary>
    /// <value><para>The ch servieds.</para></value>
    public IEnumerable<MenuContextServerLayout> ReduceAssistant
    {
      get
      {
        return this.handlerHandle;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj adcs.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj adcs.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The _OBJ_adcs.
    ///   </para>
    /// </value>
    public IEnumerable<DatabaseAttributeServerLayout> Adcs
    {
      get
      {
        return this.nameInstance;
      }

      private set
      {
        this.nameInstance = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj dacs.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj dacs.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The _OBJ_dacs.
    ///   </para>
    /// </value>
    internal IEnumerable<GroupInvokerServerLayout> Dacs
    {
      get
      {
        return this.timerCache;
      }

      private set
      {
        this.timerCache = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj ai problems.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj ai problems.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The _OBJ_ai_problems.
    ///   </para>
    /// </value>
    internal IEnumerable<ServerInfoServerLayout> RensaviaInputPairs
    {
      get
      {
        return this.childWrapper;
      }

      private set
      {
        this.childWrapper = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj ao problems.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj ao problems.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The _OBJ_ao_problems.
    ///   </para>
    /// </value>
    internal IEnumerable<StubLayoutServerLayout> RensaviaOutputPairs
    {
      get
      {
        return this.nextLine;
      }

      private set
      {
        this.nextLine = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj registers.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj registers.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The _OBJ_registers.
    ///   </para>
    /// </value>
    public Dictionary<uint, DirectoryCollectionServerLayout> SplitReference
    {
      get
      {
        return this.firstNames;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj test mode reg.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj test mode reg.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The OBJ_test mode reg.
    ///   </para>
    /// </value>
    public TreeNodeTypeServerLayout TestModeWord
    {
      get
      {
        return this.rootColor;
      }

      private set
      {
        this.rootColor = value;
      }
    }

    /// <summary>
    ///   <para>
    ///     Gets the OBJ_obj netstate.
    ///   </para>
    ///   <para>
    ///     A description of the OBJ_obj netstate.
    ///   </para>
    /// </summary>
    /// <value>
    ///   <para>
    ///     The OBJ_netstate.
    ///   </para>
    /// </value>
    private NetworkStatus PrintAction
    {
      get
      {
        bool active = this.FindReference;
        // On a console the card must also pass CheckMenu to be Active; elsewhere FindReference
        // alone decides.
        if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
        {
          active = active && this.CheckMenu;
        }

        return active ? NetworkStatus.Active : NetworkStatus.Inactive;
      }
    }

    /// <summary>
    ///   <para>
    ///     The create problemless commands.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The notification.
    ///   </para>
    /// </param>
    /// <param name="syncObjectCache">
    ///   <para>
    ///     The rel register.
    ///   </para>
    /// </param>
    /// <param name="activeManager">
    ///   <para>
    ///     The readout.
    ///   </para>
    /// </param>
    /// <param name="wrapperDisposed">
    ///   <para>
    ///     The async.
    ///   </para>
    /// </param>
    /// <returns>
    ///   <para>
    ///     The <see cref="CommandEventArgsServerLayout"/>.
    ///   </para>
    /// </returns>
    internal CommandEventArgsServerLayout TestDrive(string nextPropStore, ToolboxServerLayout syncObjectCache, bool activeManager = false, bool wrapperDisposed = false)
    {
      // A register offset is added to the card's base I/O address. For example, base 100 plus
      // offset 3 gives 103. The sum is uint, so it cannot wrap for ushort inputs.
      uint address = this.AddressInHostMemory + (uint)syncObjectCache;
      return new FunctionSiteServerLayout(this.CheckReference, address, nextPropStore, activeManager, wrapperDisposed);
    }

    /// <summary>
    ///   <para>
    ///     The create command&lt;nextPropStore&gt;.
    ///   </para>
    /// </summary>
    /// <param name="b">
    ///   <para>
    ///     The nextPropStore.
    ///   </para>
    /// </param>
    /// <param name="syncObjectCache">
    ///   <para>
    ///     The rel register.
    ///   </para>
    /// </param>
    /// <param name="activeManager">
    ///   <para>
    ///     The initial param.
    ///   </para>
    /// </param>
    /// <typeparam name="nextPropStore">
    ///   <para>
    ///     The value type.
    ///   </para>
    /// </typeparam>
    /// <returns>
    ///   <para>
    ///     The <see cref="CommandEventArgsServerLayout"/>.
    ///   </para>
    /// </returns>
    internal CommandEventArgsServerLayout ConnectPlugin<nextPropStore>(string b, ToolboxServerLayout syncObjectCache, nextPropStore activeManager)
        where nextPropStore : struct
    {
      uint address = this.AddressInHostMemory + (uint)syncObjectCache;
      return new DeviceResolverServerLayout<nextPropStore>(this.CheckReference, address, b, activeManager);
    }

    /// <summary>
    ///   <para>
    ///     The append adcs.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The custom icons.
    ///   </para>
    /// </param>
    internal void AddTemplate(IEnumerator<MenuContextServerLayout> nextPropStore)
    {
      // The number of entries taken from the enumerator is limited by the configured count.
      MenuContextServerLayout[] icons = PartitionTableServerLayout.EnablePane(nextPropStore, this.IOCardConfiguration.CheckMenuItem);

      // The entries are recorded and given the current network status before their trees are
      // built.
      this.PublishSolution(icons);
      ComponentTreeServerLayout[] trees = this.CheckReference.CloneActivity(this, from m in icons select m.Quote);
      this.Adcs = DatabaseAttributeServerLayout.DisconnectImage(this, icons, trees);
      foreach (DatabaseAttributeServerLayout m in this.Adcs)
      {
        // Each input's menu item starts disabled.
        m.TestMenuItem.IsEnabled = false;
      }

      // When the card has a clear-all command, each input's indicator is registered with it. When
      // it has none, this step is skipped.
      this.CheckReference.AttentionClearAll?.ShowBookmark((from m in this.Adcs select m.CloneServer).ToArray());
    }

    /// <summary>
    ///   <para>
    ///     The append dacs.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The custom icons.
    ///   </para>
    /// </param>
    internal void RebuildTreeNode(IEnumerator<MenuContextServerLayout> nextPropStore)
    {
      MenuContextServerLayout[] icons = PartitionTableServerLayout.EnablePane(nextPropStore, this.IOCardConfiguration.NavigateDialog);

      this.ConnectNode(icons);
      ComponentTreeServerLayout[] trees = this.CheckReference.SortDevice(this, from m in icons select m.Quote);
      this.Dacs = GroupInvokerServerLayout.DisconnectImage(this, icons, trees);
    }

    /// <summary>
    ///   <para>
    ///     The append aip.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The custom icons.
    ///   </para>
    /// </param>
    internal void RegisterReference(IEnumerator<MenuContextServerLayout> nextPropStore)
    {
      // Input pairs use half the configured channel count. For example, 8 channels give 4 pairs.
      // An odd count rounds down.
      MenuContextServerLayout[] icons = PartitionTableServerLayout.EnablePane(nextPropStore, this.IOCardConfiguration.CopyEmulator / 2);
      this.PublishSolution(icons);
      this.RensaviaInputPairs = ServerInfoServerLayout.DisconnectImage(this, icons);
    }

    /// <summary>
    ///   <para>
    ///     The append aop.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The custom icons.
    ///   </para>
    /// </param>
    internal void EnableVector(IEnumerator<MenuContextServerLayout> nextPropStore)
    {
      // Output pairs also use half the configured count, rounded down.
      MenuContextServerLayout[] icons = PartitionTableServerLayout.EnablePane(nextPropStore, this.IOCardConfiguration.UpdateDisk / 2);
      this.ConnectNode(icons);
      this.RensaviaOutputPairs = StubLayoutServerLayout.DisconnectImage(this, icons);
    }

    /// <summary>
    ///   <para>
    ///     The append cps.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The cps.
    ///   </para>
    /// </param>
    private void PublishSolution(MenuContextServerLayout[] nextPropStore)
    {
      this.rootValues.AddRange(nextPropStore);
      this.ListDatabase(nextPropStore);
    }

    /// <summary>
    ///   <para>
    ///     The append cps.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The cps.
    ///   </para>
    /// </param>
    private void ConnectNode(MenuContextServerLayout[] nextPropStore)
    {
      this.handlerHandle.AddRange(nextPropStore);
      this.ListDatabase(nextPropStore);
    }

    /// <summary>
    ///   <para>
    ///     The append registers.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The custom icons.
    ///   </para>
    /// </param>
    internal void ToggleGroup(IEnumerable<DirectoryCollectionServerLayout> nextPropStore)
    {
      foreach (DirectoryCollectionServerLayout register in nextPropStore)
      {
        // Dictionary.Add throws on a duplicate key, the test mode register's key included.
        this.SplitReference.Add(register.FreePlugin, register);
      }
    }

    /// <summary>
    ///   <para>
    ///     The handle is fitted changed.
    ///   </para>
    /// </summary>
    protected override void HandleIsFittedChanged()
    {
      base.HandleIsFittedChanged();
      // Whenever fitted status changes, every recorded entry has its network status set again.
      this.OpenSolution();
    }

    /// <summary>
    ///   <para>
    ///     The handle is active changed.
    ///   </para>
    /// </summary>
    protected override void HandleIsActiveChanged()
    {
      base.HandleIsActiveChanged();
      if (this.FindReference)
      {
        this.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}: become active, so writing {1}", this, this.TestModeWord);
        // The test mode word is written only when the card becomes active, not when it becomes
        // inactive.
        this.TestModeWord.SplitXmlFile();
      }

      // The status is refreshed after the test mode write, whether the card went active or
      // inactive.
      this.OpenSolution();
    }

    /// <summary>
    ///   <para>
    ///     The set online states.
    ///   </para>
    /// </summary>
    private void OpenSolution()
    {
      // Inputs and outputs are combined so that one status reading applies to all of them.
      this.ListDatabase(DeploymentTableServerLayout.EnablePane(this.rootValues, this.handlerHandle));
    }

    /// <summary>
    ///   <para>
    ///     The set fs netstate.
    ///   </para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The cps.
    ///   </para>
    /// </param>
    private void ListDatabase(IEnumerable<MenuContextServerLayout> nextPropStore)
    {
      // The status is read once, so every entry in the batch gets the same value.
      NetworkStatus status = this.PrintAction;
      foreach (MenuContextServerLayout m in nextPropStore)
      {
        m.Quote.NetStatus = status;
      }
    }

    /// <summary>
    ///   <para>
    ///     The to string.
    ///   </para>
    /// </summary>
    /// <returns>
    ///   <para>
    ///     The <see cref="string"/>.
    ///   </para>
    /// </returns>
    public override string ToString()
    {
      return string.Format("{0}.IOCard[{1}]", this.lastTimer, this.GlobalIndex);
    }

    /// <summary>
    ///   <para>
    ///     The dispose.
    ///   </para>
    /// </summary>
    /// <param name="disposing">
    ///   <para>
    ///     The disposing.
    ///   </para>
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // The finally block makes the base class dispose even if releasing the child collections
      // throws.
      try
      {
        if (disposing)
        {
          // A collection whose append method never ran is still null here.
          WindowServiceServerLayout.EnablePane(this.Adcs);
          WindowServiceServerLayout.EnablePane(this.Dacs);
          WindowServiceServerLayout.EnablePane(this.RensaviaInputPairs);
          WindowServiceServerLayout.EnablePane(this.RensaviaOutputPairs);
          this.SplitReference.Clear();
          // The handler is dropped so that subscribers are not kept alive after dispose.
          this.initializedHandler = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    ///   <para>
    ///     The OBJ_ev initialized.
    ///   </para>
    /// </summary>
    /// <seealso cref="EventHandler"/>
    public event EventHandler generatorInitialized
    {
      add
      {
        EventHandler current = this.initializedHandler;
        EventHandler original;
        // The compare-and-swap loop retries until no other thread changed the handler in between,
        // so concurrent subscriptions are not lost.
        do
        {
          original = current;
          EventHandler combined = (EventHandler)Delegate.Combine(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref this.initializedHandler, combined, original);
        }
        while (current != original);
      }

      remove
      {
        EventHandler current = this.initializedHandler;
        EventHandler original;
        // Removal uses the same retry loop. Removing a handler that was never added leaves the
        // chain unchanged.
        do
        {
          original = current;
          EventHandler reduced = (EventHandler)Delegate.Remove(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref this.initializedHandler, reduced, original);
        }
        while (current != original);
      }
    }

    /// <summary>
    ///   <para>
    ///     The build fs.
    ///   </para>
    /// </summary>
    private void BuildGroup()
    {
      // The handler is copied into a local first, so an unsubscribe between the check and the call
      // cannot cause a null invoke.
      EventHandler handler = this.initializedHandler;
      handler?.Invoke(this, EventArgs.Empty);
    }
  }
}
