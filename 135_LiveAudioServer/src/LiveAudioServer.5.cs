/*
 * Builds the assigner host, the per-client-function fader mute and dim functions, and the parts
 * that react to sample-rate changes for primary MADI ports. ReferenceLayoutServerLayout sets up
 * the assigner once when it is constructed, and FindVector later creates the connection collection
 * that ConditionContextServerLayout reads for its host name service. TeltanexFactoryServerLayout
 * works out one flag from the current sample rate and pushes it to every primary port's redundancy
 * function; ContextEditorServerLayout extends this by also pushing the flag to primary Blacklight
 * drivers and by re-running the logic on driver, rate and snapshot events. PageQueueServerLayout
 * builds the microphone-parameter controllers and their display formats, and
 * VectorInvokerServerLayout creates numbered input and output name functions for each processed
 * port driver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using AudioServer;
using PRIRORA.CmdInterp;
using ConnectivityDiscovery;
using PRIRORA.IODevice;
using SolraLor.GenericControl;
using PRIRORA.StatusBarLib;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  public class ReferenceLayoutServerLayout : ConnectedAssigner
  {
    /// <summary>
    /// The constructor sets the default message display and hooks the status event, then calls
    /// LoadPage for the listed emulator pages and marks three function names as deprecated.
    /// </summary>
    public ReferenceLayoutServerLayout(ComponentType type)
      : base(ServerLocation.ClientFunctionLocal, type, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.BatchFunctionLatency, true, true, true, null)
    {
      AssignerControl.SetDefaultDefaultMessageDisplay(new ToolboxTokenServerLayout());
      AssignerStatusEvent += OnAssignerStatus;

      RemoveUnsupportedEmulatorOptions();
      DeprecateFunctionNames();
    }

    /// <summary>
    /// Each call replaces MasterConnectivity with a new collection, so an earlier collection and
    /// its name service are dropped. The two config objects are not stored, so any effect they have
    /// comes from their constructors.
    /// </summary>
    public void FindVector()
    {
      MasterConnectivity = new ConnectionCollection();
      new NetworkAdapterConfig();

      new NetworkAdaptorConfigDiags();
    }

    /// <summary>
    /// Calls LoadPage on the emulator options once for each name below: one delay page, six chorus
    /// pages, Level and On, and three MEQ band-activity pages.
    /// </summary>
    private void RemoveUnsupportedEmulatorOptions()
    {
      GenericFunction.EmulatorOptions.LoadPage("SimpleDelayFirInterp");

      GenericFunction.EmulatorOptions.LoadPage("ChorusVocalFir1");
      GenericFunction.EmulatorOptions.LoadPage("ChorusVocalFir2");
      GenericFunction.EmulatorOptions.LoadPage("ChorusVocalFir3");
      GenericFunction.EmulatorOptions.LoadPage("ChorusStereoFir1");
      GenericFunction.EmulatorOptions.LoadPage("ChorusStereoFir2");
      GenericFunction.EmulatorOptions.LoadPage("ChorusStereoFir3");

      GenericFunction.EmulatorOptions.LoadPage("Level");
      GenericFunction.EmulatorOptions.LoadPage("On");

      GenericFunction.EmulatorOptions.LoadPage("MEQ8BandIsActive");
      GenericFunction.EmulatorOptions.LoadPage("MEQ16BandIsActive");
      GenericFunction.EmulatorOptions.LoadPage("MEQ24BandIsActive");
    }

    /// <summary>
    /// Each name is passed unchanged to DepricateFunctionName on the shared assigner instance.
    /// </summary>
    private void DeprecateFunctionNames()
    {
      Assigner.TheAssigner.DepricateFunctionName("MicGain");
      Assigner.TheAssigner.DepricateFunctionName("LineGain");
      Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
    }

    /// <summary>
    /// Null until FindVector runs. ConditionContextServerLayout reads it through
    /// Assigner.TheAssigner, so its host name service is null before that call.
    /// </summary>
    public ConnectionCollection MasterConnectivity { get; set; }

    /// <summary>
    /// Forwards the event arguments unchanged to ToolboxScopeServerLayout.QuoteReference and does
    /// not use the sender.
    /// </summary>
    private static void OnAssignerStatus(object sender, MsgEventArgs e)
    {
      ToolboxScopeServerLayout.QuoteReference(e);
    }
  }

  /// <summary>
  /// Defines a FaderDim function for one client-function number with a default of false. It adds
  /// one SoloGpiDimLink child labelled "Link to GPI " plus the setting, so number 1 with setting 1
  /// gives "Link to GPI 1".
  /// </summary>
  public sealed class AddinProviderServerLayout : ToolboxCollection
  {
    private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

    public AddinProviderServerLayout(int number, bool gpiSupported, ushort setting)
      : base(
      DefaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.ClientFunction, number, 0, AssignerFunctionLocation.ClientFunctionLocal), setting)
    {
      // The link function is assigned inside the argument list so that it can still be marked
      // invalid after ReduceDatabase has taken it.
      TextFile gpiLinkFunction;
      ReduceDatabase(gpiLinkFunction = new TextFile("SoloGpiDimLink", AssignerRegularity.ClientFunction, number, 0, "GLNK", "Link to GPI " + setting, this),
                    new BitmapLayout(this, GenericStorageProjectItemType.Module),
                       new DeploymentScope(this));

      // When GPI is not supported the link function is still created and registered, but it is
      // marked invalid.
      if (!gpiSupported)
        gpiLinkFunction.SetValidity(false);
    }

  }

  /// <summary>
  /// Creates one mute and one dim function for every client-function index. The settings
  /// interleave, so index 1 gives mute 2 and dim 1 and index 2 gives mute 4 and dim 3. Distinct
  /// indices therefore never share a setting, as long as 2*i fits in a ushort.
  /// </summary>
  public class ResourceAttributeServerLayout
  {
    private readonly List<ToolboxCollection> _functions = new List<ToolboxCollection>();

    public ResourceAttributeServerLayout(bool gpiSupported)
    {
      // Both bounds are inclusive, so Min and Max are each given their own pair of functions.
      for (int i = AssignerRegularityHelper.Min(AssignerRegularity.ClientFunction); i <= AssignerRegularityHelper.Max(AssignerRegularity.ClientFunction); i++)
      {
        _functions.Add(new DiskServiceServerLayout(i, gpiSupported, (ushort)(i * 2)));
        _functions.Add(new AddinProviderServerLayout(i, gpiSupported, (ushort)(i * 2 - 1)));
      }
    }

    /// <summary>
    /// Ignores event arguments that are not a CommandOptions.NetworkHelper. Otherwise it passes
    /// InBroadcastSoloMode to every function in creation order, mute before dim for each index.
    /// </summary>
    public void LoadPage(object sender, EventArgs e)
    {
      CommandOptions.NetworkHelper networkHelper = e as CommandOptions.NetworkHelper;

      if (networkHelper != null)
      {
        foreach (ToolboxCollection function in _functions)
        {
          function.GenerateQueue(networkHelper.InBroadcastSoloMode);
        }
      }
    }

  }

  /// <summary>
  /// Mirrors AddinProviderServerLayout but uses FaderMute with a SoloGpiMuteLink child, and
  /// ResourceAttributeServerLayout gives it the even settings.
  /// </summary>
  public sealed class DiskServiceServerLayout : ToolboxCollection
  {
    private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

    public DiskServiceServerLayout(int number, bool gpiSupported, ushort setting)
      : base(
      DefaultValue, new NetworkFunctionId("FaderMute", AssignerRegularity.ClientFunction, number, 0, AssignerFunctionLocation.ClientFunctionLocal), setting)
    {
      TextFile gpiLinkFunction;
      ReduceDatabase(gpiLinkFunction =
        new TextFile("SoloGpiMuteLink", AssignerRegularity.ClientFunction, number, 0, "GLNK", "Link to GPI " + setting, this), new BitmapLayout(this, GenericStorageProjectItemType.Module), new DeploymentScope(this));

      if (!gpiSupported)
        gpiLinkFunction.SetValidity(false);
    }
  }

  /// <summary>
  /// Keeps the last sample rate applied. UncheckTeltanex is true only at 48 kHz, and each
  /// assignment to it is copied to the ForcingRedundancyOn value of every primary port's redundancy
  /// function.
  /// </summary>
  public class TeltanexFactoryServerLayout
  {
    private readonly BulkIOFamilyController _controller;
    private bool _uncheckTeltanex;
    /// <summary>
    /// Holds the enum's default value until the first TestCondition, and that is the value
    /// EnableMethod would re-apply.
    /// </summary>
    private SampleRate _sampleRate;

    public TeltanexFactoryServerLayout(BulkIOFamilyController controller)
    {
      _controller = controller;
    }

    /// <summary>
    /// True only for 48 kHz; both 44.1 kHz and 96 kHz give false.
    /// </summary>
    public static bool AddLine(SampleRate sampleRate)
    {
      return sampleRate == SampleRate.S48Khz;
    }

    public BulkIOFamilyController FindOptions
    {
      get { return _controller; }
    }

    /// <summary>
    /// The query is lazy and is rebuilt on each enumeration, so it always walks the controllers'
    /// current primary ports.
    /// </summary>
    private IEnumerable<RedundancyEnabledStateFunction> RedundancyFunctions
    {
      get { return _controller.MadiPortRangeControllers.SelectMany(GetRedundancyFunctions); }
    }

    public bool UncheckTeltanex
    {
      get { return _uncheckTeltanex; }
      // The value is pushed to the redundancy functions on every assignment, even when it does not
      // change.
      private set
      {
        _uncheckTeltanex = value;
        PublishDockingPane();
      }
    }

    /// <summary>
    /// The rate is stored before the switch checks it, so an unsupported rate is still recorded
    /// when the exception is thrown. At 48 kHz devices are cleared and redundancy is forced on. At
    /// 96 kHz devices are cleared and forcing is off. At 44.1 kHz nothing is cleared and forcing is
    /// off.
    /// </summary>
    public virtual void TestCondition(SampleRate sampleRate)
    {
      _sampleRate = sampleRate;
      switch (sampleRate)
      {
        case SampleRate.S44_1Khz:
          break;
        case SampleRate.S48Khz:
        case SampleRate.S96Khz:
          // Both 48 kHz and 96 kHz clear the devices on every primary port each time the rate is
          // applied, even when the rate has not changed.
          ClearPrimaryPortDevices();
          break;
        default:
          throw new ArgumentOutOfRangeException("sampleRate");
      }
      UncheckTeltanex = AddLine(_sampleRate);
    }

    private void ClearPrimaryPortDevices()
    {
      foreach (MadiPortController madiPortController in _controller.MadiPortRangeControllers.SelectMany(GetPrimaryPorts))
      {
        madiPortController.ClearAllDevices(AddinSerializerServerLayout.PartitionConverterServerLayout.Double);
      }
    }

    /// <summary>
    /// Pushes the flag as it stands and does not recompute it from the rate. Derived classes call
    /// it after port changes.
    /// </summary>
    protected void PublishDockingPane()
    {
      foreach (RedundancyEnabledStateFunction redundancyEnabledStateFunction in RedundancyFunctions)
      {
        redundancyEnabledStateFunction.ForcingRedundancyOn = _uncheckTeltanex;
      }
    }

    /// <summary>
    /// Re-applies the stored rate through the virtual TestCondition, so an override in a derived
    /// class also runs.
    /// </summary>
    public void EnableMethod()
    {
      TestCondition(_sampleRate);
    }

    private static IEnumerable<RedundancyEnabledStateFunction> GetRedundancyFunctions(MadiPortRangeController rangeController)
    {
      return rangeController.PrimaryMadiPortControllers.Select(GetRedundancyFunction);
    }

    private static RedundancyEnabledStateFunction GetRedundancyFunction(MadiPortController portController)
    {
      return portController.RedundancyEnabledStateFunction;
    }

    private static IEnumerable<MadiPortController> GetPrimaryPorts(MadiPortRangeController rangeController)
    {
      return rangeController.PrimaryMadiPortControllers;
    }
  }

  /// <summary>
  /// Shared MEF part that uses the MADI-on-live controller as its base controller. It recomputes
  /// the flag on rate changes, re-applies it after snapshot data is cleared, and re-pushes it when
  /// a driver's detected device type changes.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(FileListServerLayout))]
  internal class ContextEditorServerLayout : TeltanexFactoryServerLayout, FileListServerLayout
  {
    private readonly BlacklightPortDriversManager _portDriversManager;

    [ImportingConstructor]
    private ContextEditorServerLayout(BlacklightPortDriversManager portDriversManager,
        GlobalBlacklightController blacklightController, GlobalMadiOnBlacklightController madiOnLiveController)
        : base(madiOnLiveController)
    {
      _portDriversManager = portDriversManager;

      // Handlers are attached only to the drivers present at construction. UpdateCompatibilityMode
      // re-queries the manager on each call, so it reaches the drivers that exist at that time.
      foreach (PrimaryBlacklightPortDriver blacklightPortDriver in PrimaryPortDrivers)
      {
        blacklightPortDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
      }

      madiOnLiveController.SampleRateChanged += OnSampleRateChanged;
      madiOnLiveController.ClearedSnapshotData += OnClearedSnapshotData;

      // No rate has been applied yet, so UncheckTeltanex still holds its default of false and every
      // primary driver starts out of compatibility mode.
      UpdateCompatibilityMode();
    }

    private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers
    {
      get { return _portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); }
    }

    /// <summary>
    /// A device-type change re-pushes the current flag to the redundancy functions without
    /// re-reading the sample rate.
    /// </summary>
    private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
    {
      PublishDockingPane();
    }

    /// <summary>
    /// The new rate is taken from the event's LoadPage member and goes through the override, so the
    /// redundancy functions and the drivers are both updated.
    /// </summary>
    private void OnSampleRateChanged(object sender,
                                        FunctionStreamServerLayout e)
    {
      TestCondition(e.LoadPage);
    }

    /// <summary>
    /// After snapshot data is cleared the stored rate is applied again, which clears the
    /// primary-port devices again at 48 kHz or 96 kHz.
    /// </summary>
    private void OnClearedSnapshotData(object sender, EventArgs e)
    {
      EnableMethod();
    }

    public override void TestCondition(SampleRate sampleRate)
    {
      // The base call must run first, because UpdateCompatibilityMode reads the UncheckTeltanex
      // value that the base call has just recomputed.
      base.TestCondition(sampleRate);
      UpdateCompatibilityMode();
    }

    /// <summary>
    /// Copies UncheckTeltanex to every primary driver that the manager currently returns.
    /// </summary>
    private void UpdateCompatibilityMode()
    {
      foreach (PrimaryBlacklightPortDriver blacklightPortDriver in PrimaryPortDrivers)
      {
        blacklightPortDriver.IsInLiveToBroadcastCompatibilityMode = UncheckTeltanex;
      }
    }
  }

  /// <summary>
  /// MEF-exported resolver that supplies display formats by parameter name and names the
  /// achieved-gain parameter. It builds the eight microphone-parameter controllers for one section.
  /// </summary>
  [Export(typeof(ActionResolver))]
  internal sealed class PageQueueServerLayout : ActionResolver
  {
    private const string GainParameterName = "Gain";
    private const string AchievedGainParameterName = "AchievedGain";
    private const string HighSensitivityParameterName = "HighSensitivity";
    private const string PadParameterName = "Pad";
    private const string AttentionParameterName = "Attention";
    private const string ClearAllAttentionLedsFunctionName = "ClearAllAttentionLeds";
    private const string PhantomPowerParameterName = "PhantomPower";
    private const string HpfInParameterName = "HpfIn";
    private const string GainOffsetParameterName = "GainOffset";
    /// <summary>
    /// Filled once by the static constructor. GenerateDockingPane returns this same instance to
    /// every caller.
    /// </summary>
    private static readonly Dictionary<string, DisplayAs> DisplayFormats;

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so the nine name constants must stay distinct. The
    /// two PrintStub calls run once, after the table has been assigned.
    /// </summary>
    static PageQueueServerLayout()
    {
      Dictionary<string, DisplayAs> configuration = new Dictionary<string, DisplayAs>();
      configuration.Add(GainParameterName, DisplayAs.DB);
      configuration.Add(AchievedGainParameterName, DisplayAs.DB);
      configuration.Add(HighSensitivityParameterName, DisplayAs.BoolOn);
      configuration.Add(PadParameterName, DisplayAs.BoolOn);
      configuration.Add(AttentionParameterName, DisplayAs.BoolOn);
      configuration.Add(ClearAllAttentionLedsFunctionName, DisplayAs.BoolOn);
      configuration.Add(PhantomPowerParameterName, DisplayAs.BoolOn);
      configuration.Add(HpfInParameterName, DisplayAs.BoolOn);
      configuration.Add(GainOffsetParameterName, DisplayAs.DB);
      DisplayFormats = configuration;
      ConnectionSite.PrintStub();
      DriveSerializer.PrintStub();
    }

    public PageQueueServerLayout()
    {}

    public Dictionary<string, DisplayAs> GenerateDockingPane
    {
      get { return DisplayFormats; }
    }

    public string DisableWindow
    {
      get { return AchievedGainParameterName; }
    }

    /// <summary>
    /// Calls functionIdFor once per parameter name and returns the controllers in a fixed order,
    /// with gain first and gain offset last. The ClearAllAttentionLeds function is created here but
    /// is not part of the returned array.
    /// </summary>
    public TemplateServerLayout[] ExitActivator(Func<string, FunctionId> functionIdFor, AutoSection section)
    {

      AttentionParameterController attentionParameterController;
      ToolboxStreamServerLayout gainController;

      MethodDesignerServerLayout gainOffsetController;

      TemplateServerLayout[] controllers = new TemplateServerLayout[]
                   {
          gainController =
            new ToolboxStreamServerLayout(
              functionIdFor.Invoke(GainParameterName), section),
          new HighGainSensitivityParameterController(
            functionIdFor.Invoke(HighSensitivityParameterName),
            section),
          new PadParameterController(
            functionIdFor.Invoke(PadParameterName),
            section),
          new ImageListServerLayout(
            functionIdFor.Invoke(AchievedGainParameterName)),
          attentionParameterController =
            new AttentionParameterController(
            functionIdFor.Invoke(AttentionParameterName),
            section),
          new PhantomPowerParameterController(
            functionIdFor.Invoke(PhantomPowerParameterName),
            section),
          new HpfInParameterController(
            functionIdFor.Invoke(HpfInParameterName),
            section),
          gainOffsetController =
            new MethodDesignerServerLayout(
            functionIdFor.Invoke(GainOffsetParameterName))
        };
      // This runs after the array has been built, because both the gain controller and the
      // gain-offset controller must exist before BuildDirectory is handed to QuoteDialog.
      gainController.QuoteDialog(gainOffsetController.BuildDirectory);

      // The new function is not stored or returned. Any link it keeps to the attention controller
      // comes from its constructor.
      new PerRegularClearAllAttentionLedsFunction(functionIdFor.Invoke(ClearAllAttentionLedsFunctionName), attentionParameterController);

      return controllers;
    }
  }

  /// <summary>
  /// Shared MEF part whose base receives the host name service read once, when the part is
  /// constructed.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesLocalHostName))]
  public sealed class ConditionContextServerLayout : PathScope
  {
    [ImportingConstructor]
    private ConditionContextServerLayout()
      : base(HostNameService)
    {
    }

    /// <summary>
    /// The cast through object throws InvalidCastException if the assigner is not a
    /// ReferenceLayoutServerLayout. A null connection collection gives a null service, for example
    /// before FindVector has run.
    /// </summary>
    private static ServerNameService HostNameService
    {
      get
      {
        ConnectionCollection connectionCollection = ((ReferenceLayoutServerLayout)(object)Assigner.TheAssigner).MasterConnectivity;

        return connectionCollection == null ? null : connectionCollection.NameService;
      }
    }
  }

  /// <summary>
  /// Turns each port driver's numbered input and output domains into name functions that carry the
  /// driver's own regularity, index and sub-index.
  /// </summary>
  internal static class VectorInvokerServerLayout
  {
    /// <summary>
    /// Caches the selector delegate so the method group is converted only once; concurrent first
    /// calls may each assign an equal delegate.
    /// </summary>
    private static Func<Domain, int, ClientStackServerLayout<Domain, int>> _numberDomain;

    /// <summary>
    /// Returns early for a null driver. The out parameters fill the arguments object before either
    /// name function is used, because the ids are built from those fields.
    /// </summary>
    public static void LoadPage(MainDspCorePrimaryMadiPortDriver portDriver)
    {
      AspectDictionaryServerLayout arguments = new AspectDictionaryServerLayout();
      if (portDriver == null)
        return;
      portDriver.GetAssignerFunctionArguments(out arguments.Regularity, out arguments.Index, out arguments.SubIndex);

      AddNameFunctions(portDriver.MadiPortNetDomains.NumberedInputDomains, arguments.InputNameId);
      AddNameFunctions(portDriver.MadiPortNetDomains.NumberedOutputDomains, arguments.OutputNameId);
    }

    private static void AddNameFunctions(IEnumerable<Domain> domains, Func<int, FunctionId> functionIdFor)
    {
      IEnumerable<Domain> source = domains;
      Func<Domain, int, ClientStackServerLayout<Domain, int>> selector;
      if ((selector = _numberDomain) == null)
        selector = _numberDomain = NumberDomain;
      foreach (var numberedDomain in source.Select(selector))
      {
        FunctionId functionId = functionIdFor(numberedDomain.number);
        // Numbers start at 1, so the third domain (index 2) gives "Input Name 3" with the label
        // "3" in invariant culture. RebuildControl is false only for aux and OSC regularities.
        new DatabaseSiteServerLayout(functionId, numberedDomain.number.ToString(CultureInfo.InvariantCulture)) { ShowRegistry = numberedDomain.domain, RebuildControl = functionId.IsMainRegularity() };
      }
    }

    /// <summary>
    /// Extension method: every regularity other than AuxAssignerFunction and OscFunction counts as
    /// main.
    /// </summary>
    private static bool IsMainRegularity(this FunctionId functionId)
    {
      switch (functionId.Regularity)
      {
        case AssignerRegularity.AuxAssignerFunction:
        case AssignerRegularity.OscFunction:
          return false;
        default:
          return true;
      }
    }

    private static ClientStackServerLayout<Domain, int> NumberDomain(Domain domain, int index)
    {
      return new ClientStackServerLayout<Domain, int>(domain, index + 1);
    }

    /// <summary>
    /// Nested MEF export that sends each port it is given straight to LoadPage.
    /// </summary>
    [Export(typeof(IControlsMadiPorts))]
    private class NetworkServiceServerLayout : IControlsMadiPorts
    {
      void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver)
      {
        LoadPage(portDriver);
      }
    }

    /// <summary>
    /// Holds the values written by GetAssignerFunctionArguments. Its two methods add only the name
    /// prefix and the number to them.
    /// </summary>
    private sealed class AspectDictionaryServerLayout
    {
      public AssignerRegularity Regularity;
      public int Index;
      public int SubIndex;

      public FunctionId InputNameId(int number)
      {
        return new FunctionId("Input Name " + number, Regularity, Index, SubIndex);
      }

      public FunctionId OutputNameId(int number)
      {
        return new FunctionId("Output Name " + number, Regularity, Index, SubIndex);
      }
    }
  }

  /// <summary>
  /// Both interfaces return the same static Level, which is read from IoCommandLevel.CmdLevel once
  /// when the type is initialised.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesBlacklightCmdLevel))]
  [Export(typeof(IProvidesCmdLevel))]
  internal sealed class ImageSettingsServerLayout : IProvidesCmdLevel, IProvidesBlacklightCmdLevel
  {
    public static readonly PartitionSerializer Level = IoCommandLevel.CmdLevel;

    PartitionSerializer IProvidesCmdLevel.CmdLevel
    {
      get { return Level; }
    }

    PartitionSerializer IProvidesBlacklightCmdLevel.CmdLevel
    {
      get { return Level; }
    }
  }

  /// <summary>
  /// Keeps no state. Its only effect is to close registration on the device manager's MADI port
  /// range drivers as soon as MEF creates the part.
  /// </summary>
  [Export(typeof(FileListServerLayout))]
  internal sealed class DriveProviderServerLayout : FileListServerLayout
  {
    [ImportingConstructor]
    private DriveProviderServerLayout(DeviceManager deviceManager)
    {
      deviceManager.MadiPortRangeDrivers.CloseRegistration();
    }
  }
}
