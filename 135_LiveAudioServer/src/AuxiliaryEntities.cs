/*
 * Builds the input-source control parameter controllers and their supplementary assigner
 * functions, and wires MADI port and Blacklight status handling into the audio engine at server
 * start. Both classes are exported through MEF. AddinGroupAttribute asks a disposable builder for
 * the controllers, links the gain controller to the gain offsetter, and creates extra functions
 * from function ids the same builder formats. DeviceSiteGroupAttribute's constructor gives
 * listener callbacks to AudioEngine.Instance, connects the detection announcer to the engine's
 * push handler, and then starts port update handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using LiveAudioServer.IO;

namespace LiveAudioServer {
  [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
  internal sealed class AddinGroupAttribute : IBuildsInputSourceControlSectionParameterControllers {
    /// <summary>
    /// Default LED passed to RealToLed alongside the thresholds below for the gain compensation
    /// status function.
    /// </summary>
    private static readonly LedValueEventArgs DefaultGainCompensationLed =
      new LedValueEventArgs(LedStatus.On1, LedColourType.Green, LedColourType.Off);

    /// <summary>
    /// SortedDictionary keeps its keys in ascending order, so the 0 entry (Off) always precedes the
    /// 1E-6 entry (blue On1) when RealToLed reads them.
    /// </summary>
    private static readonly SortedDictionary<double, LedValueEventArgs> GainCompensationLedThresholds =
      new SortedDictionary<double, LedValueEventArgs> {
        {0, LedValueEventArgs.Off},
        {1E-6, new LedValueEventArgs(LedStatus.On1, LedColourType.Blue, LedColourType.Off)}
      };

    /// <summary>
    /// Each function name is computed once, from its parameter id through AttachConnection, and
    /// returned unchanged by the matching property below.
    /// </summary>
    private static readonly string CompensatedGainName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.AchievedGain);

    private static readonly string NetIoMicGainName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.NetIoMicGain);

    private static readonly string NetIoMicGainCompPointName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.NetIoMicGainCompensationPoint);

    private static readonly string NetIoPadName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.NetIoPad);

    private static readonly string NetIoPadAmountName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.NetIoPadAmount);

    private static readonly string NetIoAutoPadName =
      AddinSerializerGroupAttribute.AttachConnection(InputSourceControlParameterId.NetIoAutoPadEngage);

    /// <summary>
    /// C# runs the static field initialisers above before this body, so the names already exist
    /// when both conversion schemes are initialised.
    /// </summary>
    static AddinGroupAttribute() {
      ChannelAdcParameterSchemeConversion.Init();
      TalkbackChannelAdcParameterSchemeConversion.Init();
    }

    public HashSet<string> FunctionNameStems =>
      AddinSerializerGroupAttribute.DeployControl;

    public string CompensatedGainFunctionName =>
      CompensatedGainName;

    public string NetIoMicGainFunctionName =>
      NetIoMicGainName;

    public string NetIoMicGainCompPointFunctionName =>
      NetIoMicGainCompPointName;

    public string NetIoPadFunctionName =>
      NetIoPadName;

    public string NetIoPadAmountFunctionName =>
      NetIoPadAmountName;

    public string NetIoAutoPadFunctionName =>
      NetIoAutoPadName;

    /// <summary>
    /// Returns the controllers from the builder and, through the out parameter, the extra assigner
    /// functions built from ids the same builder produces.
    /// </summary>
    public ParameterController[] BuildParameterControllers(
      Func<string, FunctionId> buildIdFromName,
      AutoSection autoSection,
      out AssignerFunction[] supplementaryAssignerFunctions) {
      // Every FormatDeviceAndClearServer call must happen inside this using block, because the
      // builder is disposed when the block ends.
      using (var builder = new ConfigConverterGroupAttribute(buildIdFromName, autoSection)) {
        // Controllers are looked up by parameter id and cast to concrete types, so the Gain,
        // GainOffset, Attention and LocalOwnership entries must hold those controller types.
        var controllers = builder.BuildSolutionAndClearServer();
        ((AnalogueGainParameterController)controllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(
          ((GainOffsetParameterController)controllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);

        var gainAuditionId = builder.FormatDeviceAndClearServer(InputSourceControlParameterId.GainAudition);
        // Only the momentary form of the gain audition latch is kept and returned; its name is the
        // id name prefixed with "Momentary".
        AssignerFunction momentaryGainAudition = new LatchToMomentarySwitch(
          gainAuditionId,
          "Momentary" + gainAuditionId.Name,
          false,
          (string[])null,
          AssignerFunctionLocation.Runtime).MomentaryAssignerFunction;

        new PerRegularClearAllAttentionLedsFunction(
          builder.FormatDeviceAndClearServer(InputSourceControlParameterId.ClearAllAttentionLeds),
          (AttentionParameterController)controllers[InputSourceControlParameterId.Attention]);

        var familyFunction = new IoParametersFamilyAssignerFunction(
          builder.FormatDeviceAndClearServer(InputSourceControlParameterId.Family));
        var localOwnershipFunction = new LocalOwnershipActionAssignerFunction(
          builder.FormatDeviceAndClearServer(InputSourceControlParameterId.LocalOwnershipAction),
          (LocalOwnershipStateParameterController)controllers[InputSourceControlParameterId.LocalOwnership]);

        // ToArray runs both lazy iterators now, while the builder is still undisposed, rather than
        // when the result is later enumerated.
        var netIoForwardingFunctions = ImageEditorGroupAttribute.ClearServer(builder.FormatDeviceAndClearServer).ToArray();
        var activeForwardingFunctions = EditorDictionaryGroupAttribute.DeployControl(builder.FormatDeviceAndClearServer).ToArray();

        var compensationPointId = builder.FormatDeviceAndClearServer(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
        // Both nudge switches act on the active compensation point id, one adding 3.0 and the
        // other adding -3.0 per press.
        var nudgeIncrement = new RealToDeltaSwitch(
          compensationPointId,
          "NudgeIncrement" + compensationPointId.Name,
          new[] {"Inc"},
          3.0,
          AssignerFunctionLocation.Runtime);
        var nudgeDecrement = new RealToDeltaSwitch(
          compensationPointId,
          "NudgeDecrement" + compensationPointId.Name,
          new[] {"Dec"},
          -3.0,
          AssignerFunctionLocation.Runtime);

        var compensatingTrimId = builder.FormatDeviceAndClearServer(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
        // Status LED function driven by the compensating trim value, using the thresholds and
        // default LED declared above.
        var compensationStatusLed = new RealToLed(
          compensatingTrimId,
          "LedStatus" + compensatingTrimId.Name,
          new[] {"GCSt", "Gain Comp Status", "Gain Compensation Status"},
          GainCompensationLedThresholds,
          DefaultGainCompensationLed,
          AssignerFunctionLocation.Runtime);

        // Order of the supplementary functions: family, local ownership, momentary audition, then
        // the Net IO forwarding functions, the active forwarding functions, and finally the two
        // nudge switches and the status LED.
        supplementaryAssignerFunctions = Enumerables.Flatten(new IEnumerable<AssignerFunction>[] {
          new AssignerFunction[] {familyFunction, localOwnershipFunction, momentaryGainAudition},
          netIoForwardingFunctions,
          activeForwardingFunctions,
          new AssignerFunction[] {nudgeIncrement.SwitchFunction, nudgeDecrement.SwitchFunction, compensationStatusLed.LedFunction}
        }).ToArray();

        // Order follows the controller collection's own enumeration.
        return controllers.Values.ToArray();
      }
    }
  }

  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class DeviceSiteGroupAttribute : ServerBootstrapComponent {
    /// <summary>
    /// MEF calls this private constructor and supplies the port drivers manager.
    /// </summary>
    [ImportingConstructor]
    private DeviceSiteGroupAttribute(BlacklightPortDriversManager manager) {
      var signalLockStatusListener = new MadiPortsSignalLockStatusListener();
      var redundancyControlListener = new MadiPortsRedundancyController();
      // The engine keeps only the delegates taken from the two listeners, not the listener
      // objects.
      AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler =
        signalLockStatusListener.SignalLockUpdateHandler;
      AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController =
        redundancyControlListener.HardwareRangeRedundancyController;
      // The announcer is connected to the engine's push handler before port updates start.
      var blacklightDeviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
      blacklightDeviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(
        AudioEngine.Instance.BlacklightStatusPushHandler);

      new BlacklightPortUpdatesHandler(manager, blacklightDeviceDetectionAnnouncer)
        .StartHandlingUpdates();
    }
  }
}
