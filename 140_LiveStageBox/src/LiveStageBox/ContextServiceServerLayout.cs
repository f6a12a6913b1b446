/*
 * Holds the behaviour shared by stage-box drivers. The constructor creates one router card from
 * the subclass's configuration and subscribes to its events, and the card is disposed with the
 * driver. The device occupies a fixed memory window, base 0 and size 1024, which QuoteVector,
 * DeploySolution and AddServer all use. BuildAndRegisterIO adds GPIO and MIDI sub-hosts, while
 * subclasses create the audio sub-host through SelectStore. AddServer works out the online state
 * from the host, the router card and the configuration read from memory. AddDeployment builds
 * firmware version entries for the router card and for every hosted I/O card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using IOCard;

namespace LiveStageBox
{
  internal abstract class ContextServiceServerLayout : BulkIODeviceDriver, PageManagerServerLayout,
    PackageProviderServerLayout, ClientSiteServerLayout, IHostsRouterCard, ActivitySetServerLayout
  {
    /// <summary>
    /// The values 1, 2 and 3 match the numbers passed to the SubHost constructors for the Audio,
    /// GPIO and MIDI sub-hosts.
    /// </summary>
    public enum PackageServiceServerLayout
    {
      nextPropStore = 1,
      syncObjectCache = 2,
      activeManager = 3,
    }

    private static readonly Dictionary<PackageServiceServerLayout, string>
        subHostNames = new Dictionary<PackageServiceServerLayout, string>()
        { { PackageServiceServerLayout.nextPropStore, "Audio" },
          { PackageServiceServerLayout.syncObjectCache, "GPIO" },
          { PackageServiceServerLayout.activeManager, "MIDI" }};

    /// <summary>
    /// One trace source is shared by all drivers. The factory class also writes to it, and Trace
    /// returns it.
    /// </summary>
    internal static readonly SeverityTraceSource childUriAndsyncObjectCache =
        new SeverityTraceSource("StageBox", true);

    private readonly Card041 routerCard;
    private bool namingFlag;
    private SolutionTokenServerLayout readerWriter;
    private ushort indexInChain;

    protected ContextServiceServerLayout(RegistryScopeServerLayout owner, ushort index,
                                   Configuration configuration)
        : base(owner)
    {
      // IndexInChain is set first because DisableNode, which later code reads, returns it.
      IndexInChain = index;

      ReaderWriter = new SolutionTokenServerLayout(this);

      routerCard = new Card041(this, configuration, 0u);

      // These handlers are attached once per instance. Dispose does not detach them.
      DisableTemplate.SignalFlowsChanged += OnSignalFlowsChanged;
      DisableTemplate.queryHandle += OnConnectionChanged;
      DisableTemplate.FirmwareVersionsChanged += OnFirmwareVersionsChanged;
      // Copies the current signal flows at once, so ChangeEmulator is correct before the first
      // SignalFlowsChanged event.
      ChangeEmulator = DisableTemplate.SignalFlows;
    }

    public override ushort DisableNode { get { return IndexInChain; } }
    public Card041 DisableTemplate { get { return routerCard; } }
    /// <summary>
    /// RouterCard and DisableTemplate return the same instance.
    /// </summary>
    public Card041 RouterCard { get { return DisableTemplate; } }

    public SolutionTokenServerLayout ReaderWriter
    {
      get { return readerWriter; }
      private set { readerWriter = value; }
    }

    public uint ExtractImage { get { return 1024u; } }
    public uint EditDomain { get { return 0u; } }
    public Encoding SearchAspect { get { return Encoding.Unicode; } }

    /// <summary>
    /// Returns null when DetachQueue is null. Otherwise it returns the MemoryController of the
    /// port's MadiConnector aspect.
    /// </summary>
    public StubInvokerServerLayout SaveMemory
    {
      get
      {
        var port = DetachQueue;
        if (port == null)
          return null;
        else
          return port.SortReference.DisconnectAspect<MadiConnector>().MemoryController;
      }
    }

    ActivitySetServerLayout PackageProviderServerLayout.FreeDisk { get { return this; } }

    /// <summary>
    /// Returns null when there is no FreeAssistant slot, instead of throwing.
    /// </summary>
    public DeploymentResolverServerLayout OperatingLevel
    {
      get
      {
        var slot = FreeAssistant;
        if (slot == null)
          return null;
        else
          return slot.Services.DisconnectAspect<DeploymentResolverServerLayout>();
      }
    }

    public sealed override SeverityTraceSource Trace { get { return childUriAndsyncObjectCache; } }

    public override PRIRORA.SolraLor.CommunicationsProtocol CommunicationsProtocol
    {
      get { return MadiCommunicationsProtocol.Instance; }
    }

    protected override string BulkIOName
    {
      get { return subHostNames[PackageServiceServerLayout.nextPropStore]; }
    }

    /// <summary>
    /// Setting the current value does nothing. On a real change, ConnectDatabase is reset from
    /// CloneFile only if the device has no custom name.
    /// </summary>
    bool ActivitySetServerLayout.SaveVector
    {
      get { return namingFlag; }
      set
      {
        if (namingFlag == value)
          return;
        namingFlag = value;
        if (!HasCustomName)
          ConnectDatabase = CloneFile;
      }
    }

    public ushort IndexInChain
    {
      get { return indexInChain; }
      private set { indexInChain = value; }
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        // The router card is disposed only on an explicit dispose. The finally block still runs
        // the base dispose if the card's Dispose throws.
        if (disposing)
          DisableTemplate.Dispose();
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    bool PageManagerServerLayout.QuoteVector(uint address)
    {
      // The range is half-open: with base 0 and size 1024, address 1023 is accepted and 1024 is
      // rejected. The sum cannot overflow for these values.
      return address >= EditDomain && address < EditDomain + ExtractImage;
    }

    protected override void HandleEnvironmentChanged()
    {
      Host netHost;
      ComponentTreeServerLayout card041;

      base.HandleEnvironmentChanged();

      Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
      try
      {
        Trace.TraceEvent(TraceEventType.Information, 0,
                         "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

        // The current host is handed to the router card. When it is null, the component is cleared
        // but any existing Fallback is left in place.
        netHost = UpdatePane;

        card041 = DisableTemplate.NameInMemory;
        if (card041 != null)
        {
          card041.UncheckComponent = netHost;
          if (netHost != null)
            card041.Fallback = new ComponentTreeServerLayout.DirectoryServerLayout(GetName);
        }
      }
      finally
      {
        // The finally block always pairs the Stop event with the Start event, even when an
        // exception is thrown.
        Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
      }
    }

    protected SubHost SelectStore(Host netHost)
    {
      // This assigns BulkIOSubHost as well as returning it. Subclasses must call it before
      // building audio I/O that reads BulkIOSubHost.
      return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
    }

    protected override void BuildAndRegisterIO(Host netHost)
    {
      // Only GPIO and MIDI are built here, in that order, after the base. Audio is left to the
      // subclass.
      base.BuildAndRegisterIO(netHost);
      BuildGpioIO(netHost);
      BuildMidiIO(netHost);
    }

    private void BuildGpioIO(Host netHost)
    {
      var subHost = new SubHost(netHost, 2,
                                  subHostNames[PackageServiceServerLayout.syncObjectCache]);

      var gpiIO = DisableTemplate.BuildGpiIO(subHost, FreeAssistant);
      BatchBuildActivity(gpiIO.DeviceIOCollection, true);

      gpiIO.RegisterRoutableIO(FreeAssistant);
    }

    private void BuildMidiIO(Host netHost)
    {
      var subHost = new SubHost(netHost, 3, subHostNames[PackageServiceServerLayout.activeManager]);

      // The MIDI controller is chosen by the Id of the current DetachQueue port.
      var midiController = FreeAssistant.Services.DisconnectAspect<IHasMidiControllers>().
                                         GetMidiController(DetachQueue.Id);

      var midiIO = DisableTemplate.BuildMidiIO(subHost, FreeAssistant, midiController, DisableNode);
      BatchBuildActivity(midiIO.DeviceIOCollection, true);

      midiIO.RegisterRoutableIO(FreeAssistant);
    }

    public bool DeploySolution(StubSiteServerLayout memoryWindow)
    {
      // The subtraction is unsigned, so an address below EditDomain would wrap to a large value,
      // and one comparison rejects both sides. For example, address 1500 gives 1500, which is at
      // least 1024, so it throws.
      uint aspect = memoryWindow.DisconnectAspect - EditDomain;

      if (aspect >= ExtractImage)
      {
        throw new ArgumentException(
          "Memory window is not within range of this stage box", "memoryWindow");
      }

      var wasConnected = DisableTemplate.FindReference;
      // The router card receives the window together with its offset inside the device. A false
      // result from the card is passed back without changing DeployBuilder.
      if (!DisableTemplate.HandleMemoryChanged(memoryWindow, aspect))
        return false;

      // DeployBuilder is set only when this call takes the card from disconnected to connected. It
      // is never cleared here.
      if (!wasConnected && DisableTemplate.FindReference)
        DeployBuilder = true;

      return true;
    }

    public override bool BuildContext(int key, object value)
    {
      // When QuoteAddin handles the key, ChangeGroup and the base class are both skipped.
      if (DockingPaneQueueServerLayout.QuoteAddin(DisableTemplate, key, value))
        return true;

      DockingPaneQueueServerLayout.ChangeGroup(DisableTemplate, key, value);

      // This check is the same as returning the base result directly.
      if (!base.BuildContext(key, value))
        return false;

      return true;
    }

    public override bool AddDeployment(out VersionData[] versionData)
    {
      var dialog = DetachQueue;
      // Either missing object makes the method return false with a null array.
      if (dialog == null)
      {
        versionData = null;
        return false;
      }

      var theme = FreeAssistant;
      if (theme == null)
      {
        versionData = null;
        return false;
      }

      var firmwareVersioning =
        theme.Services.DisconnectAspect<IBuildsFirmwareVersionData>();

      var id = dialog.Id;
      // The MADI number is one-based: port Id 0 gives the prefix "(MADI 1) ".
      var name = "(MADI " + (id + 1) + ") " + DetachCondition.Name;

      // The first entry is always the router card. The capacity of 3 is only an initial size, and
      // the list grows when more cards are hosted.
      var versions = new List<VersionData>(3)
      { firmwareVersioning.Get041VersionData(
        new VersionedComponentInfo(
          name,
          DisableTemplate.FirmwareVersion,
          id,
          DisableNode,
          false))
      }; 

      // The card iterator is lazy and runs here. An unsupported card variant throws
      // NotSupportedException out of AddDeployment.
      versions.AddRange(GetIOCardVersions(firmwareVersioning, name));

      versionData = versions.ToArray();

      // Each entry is formatted as "Name: CurrentVersion" before it is joined into one trace
      // message.
      Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
        versionData.Select(FormatVersion).SearchPartition(false, true));

      return true;
    }

    private IEnumerable<VersionData> GetIOCardVersions(IBuildsFirmwareVersionData firmwareVersioning, string name)
    {
      var port = DetachQueue;
      // DetachQueue is checked again because this iterator reads it on its own, when AddRange
      // enumerates it.
      if (port == null)
        yield break;

      var id = port.Id;
      var ioCards = DisableTemplate.HostedIOCards;

      for (var index = 0; index < ioCards.Length; index++)
      {
        var ioCard = ioCards[index];

        // Empty card slots are skipped, but index still counts them, so each card's version data
        // keeps its physical slot number.
        if (ioCard != null)
        {
          var line = new VersionedComponentInfo(name,
            ioCard.FirmwareVersion, id,
            DisableNode, false);

          var variant = ioCard.IOCardConfiguration.InsertSymbol;
          switch (variant)
          {
            case ToolboxEditorServerLayout.Card023:
              yield return firmwareVersioning.Get023VersionData(line, index);
              break;
            case ToolboxEditorServerLayout.Card053:
              yield return firmwareVersioning.Get053VersionData(line, index);
              break;
            default:
              throw new NotSupportedException(
                "I/O card variant " + variant);
          }
            
        }
      }
    }

    protected sealed override void AddServer()
    {
      // The checks run in a fixed order: host, router card, then configuration in memory. The
      // first failure sets the device offline and logs that reason.
      if (!SortDialog)
      {
        ConnectActivator = false;
        Trace.TraceEvent(TraceEventType.Information, 0,
                         "{0} RefreshIsOnline: offline because host is offline", this);
        return;
      }

      if (!DisableTemplate.FindReference)
      {
        ConnectActivator = false;
        Trace.TraceEvent(TraceEventType.Information, 0,
                         "{0} RefreshIsOnline: offline because router card is offline", this);
        return;
      }

      // Reads the device's whole 1024-word window so the router card can confirm that its
      // configuration is present.
      var currentAspects = ReaderWriter.CleanAddin(EditDomain, ExtractImage);

      if (!DisableTemplate.ConfirmIsInMemory(currentAspects))
      {
        ConnectActivator = false;
        Trace.TraceEvent(TraceEventType.Information, 0,
                         "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
        return;
      }

      ConnectActivator = true;
      Trace.TraceEvent(TraceEventType.Information, 0,
                       "{0} RefreshIsOnline: device is online", this);
    }

    private void OnSignalFlowsChanged(object sender, EventArgs e)
    {
      // Keeps ChangeEmulator in step with the router card's current signal flows.
      ChangeEmulator = DisableTemplate.SignalFlows;
    }

    private void OnConnectionChanged(object sender, EventArgs e)
    {
      // A connection change on the router card triggers a new evaluation of the online state.
      AddServer();
    }

    private void OnFirmwareVersionsChanged(object sender, EventArgs e)
    {
      ShowPane();
    }

    private string GetName()
    {
      return CloneFile;
    }

    private static string FormatVersion(VersionData versionData)
    {
      return string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion);
    }
  }
}
