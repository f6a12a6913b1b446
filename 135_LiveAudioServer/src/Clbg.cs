/*
 * Builds the assigner functions and parameter controllers for the input source control section,
 * and wires hardware status and MADI port naming into the running server through MEF exports.
 * InputSourceControlSectionParameterControllersBuilder gets the section's controllers from
 * MemoryAttributeMemoryResolver and links the gain controller to the gain offsetter. It then adds
 * supplementary functions, including the switches from ConventionalToActiveSwitches and
 * ActiveNetIoParameterSwitches. Those switches forward one of two source parameters to an "Active"
 * parameter, chosen by the family parameter or by the LED state of the NetIo analogue mic input
 * mode. For each MADI port given to MadiPortDomainNames, one name function is made per numbered
 * input and output domain, with ids that carry the port's regularity and numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
  /// <summary>
  /// Forwards either a conventional parameter or its NetIo counterpart to each "Active" parameter,
  /// chosen by the console family. The ActiveGain entry forwards from ActiveNetIoGain, which is
  /// itself an output of ActiveNetIoParameterSwitches, so for that entry the choice passes through
  /// two levels.
  /// </summary>
  sealed class ConventionalToActiveSwitches
  {
    /// <summary>
    /// Gives BlacklightII index 0 and Madi index 1. FamilyToIndex falls back to 0 for any other
    /// family, so such families take the same source as BlacklightII.
    /// </summary>
    static readonly Dictionary<Families, int> IndexByFamily = new Dictionary<Families, int>
    {
      {Families.BlacklightII, 0},
      {Families.Madi, 1}
    };

    /// <summary>
    /// The order of each array pairs with the indices in IndexByFamily: the first source goes with
    /// 0 (BlacklightII) and the second with 1 (Madi). For example, ActivePad pairs Pad with 0 and
    /// NetIoPad with 1.
    /// </summary>
    static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> SourcesByActiveParameter =
      new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
      {
        {
          InputSourceControlParameterId.ActiveGain,
          new[] {InputSourceControlParameterId.Gain, InputSourceControlParameterId.ActiveNetIoGain}
        },
        {
          InputSourceControlParameterId.ActivePad,
          new[] {InputSourceControlParameterId.Pad, InputSourceControlParameterId.NetIoPad}
        },
        {
          InputSourceControlParameterId.ActiveHighGainSensitivity,
          new[]
          {InputSourceControlParameterId.HighSensitivity, InputSourceControlParameterId.NetIoAnalogueMicInputMode}
        },
        {
          InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
          new[] {InputSourceControlParameterId.HpfIn, InputSourceControlParameterId.LimiterIn}
        },
      };

    /// <summary>
    /// A family missing from IndexByFamily yields 0 through TryGetValueOrDefault instead of
    /// throwing.
    /// </summary>
    static int FamilyToIndex(EnumValueEventArgs<Families> familyArgs)
    {
      return DictionaryHelperFunctions.TryGetValueOrDefault(IndexByFamily, familyArgs.EnumValue, 0);
    }

    /// <summary>
    /// This is a lazy iterator, so buildId runs only as the result is enumerated. Each enumeration
    /// yields new function objects, so the caller materializes it once with ToArray.
    /// </summary>
    public static IEnumerable<AssignerFunction> Build(
      Func<InputSourceControlParameterId, FunctionId> buildId)
    {
      // Built once and shared as the selector by all four forwarding functions.
      var selectorId = buildId(InputSourceControlParameterId.Family);

      foreach (var kvp in SourcesByActiveParameter)
      {
        var output = buildId(kvp.Key);

        // The output's display placement is looked up from the active parameter's id.
        var location = DomainInvokerMemoryResolver.CheckPath(kvp.Key);

        // Source ids are built in array order, which keeps each position aligned with its index.
        var inputs = kvp.Value.Select(buildId).ToArray();

        // The selector is the family parameter's ID, built from Family. Each
        // change of family is turned into an index by FamilyToIndex.
        yield return new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>(output, location, selectorId, AssignerFunctionLocation.Panel, FamilyToIndex, AssignerFunctionLocation.Panel, inputs);
      }
    }
  }

  /// <summary>
  /// Uses the same forwarding scheme, but each active NetIo parameter picks between its line and
  /// mic variant. The choice is made by the LED state of NetIoAnalogueMicInputMode rather than by
  /// family.
  /// </summary>
  sealed class ActiveNetIoParameterSwitches
  {
    /// <summary>
    /// Each array lists the line variant first and the mic variant second, matching the 0 and 1
    /// that ledToIndex produces.
    /// </summary>
    static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> SourcesByActiveParameter =
      new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
      {
        {
          InputSourceControlParameterId.ActiveNetIoGain,
          new[] {InputSourceControlParameterId.NetIoLineGain, InputSourceControlParameterId.NetIoMicGain}
        },
        {
          InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
          new[]
          {
            InputSourceControlParameterId.NetIoLineGainCompensationPoint,
            InputSourceControlParameterId.NetIoMicGainCompensationPoint
          }
        },
        {
          InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
          new[]
          {
            InputSourceControlParameterId.NetIoLineGainCompensatingTrim,
            InputSourceControlParameterId.NetIoMicGainCompensatingTrim
          }
        },
        {
          InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
          new[]
          {
            InputSourceControlParameterId.ResetNetIoLineGainCompensation,
            InputSourceControlParameterId.ResetNetIoMicGainCompensation
          }
        },
      };

    public static IEnumerable<AssignerFunction> Build(
      Func<InputSourceControlParameterId, FunctionId> buildId)
    {
      FunctionId selectorId = buildId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);

      // Only a RedFlashing LED yields 1, the mic variant. Every other status, Off included, yields
      // 0, the line variant.
      FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex ledToIndex = value =>
        value.LedStatus == LedStatus.RedFlashing ? 1 : 0;

      foreach (var kvp in SourcesByActiveParameter)
      {
        FunctionId output = buildId(kvp.Key);

        DisplayAs location = DomainInvokerMemoryResolver.CheckPath(kvp.Key);
        FunctionId[] inputs = kvp.Value.Select(buildId).ToArray();
        yield return
          new FunctionForwardingAssignerFunction<LedValueEventArgs>(output, location, selectorId,
            AssignerFunctionLocation.Panel, ledToIndex, AssignerFunctionLocation.Panel, inputs);
      }
    }
  }

  /// <summary>
  /// MEF export that builds the controllers and supplementary assigner functions for the input
  /// source control section.
  /// </summary>
  [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
  sealed class InputSourceControlSectionParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
  {
    static readonly LedValueEventArgs GainCompensationDefaultLed;

    /// <summary>
    /// Passed to RealToLed together with GainCompensationDefaultLed for the gain compensation
    /// status LED. The SortedDictionary keeps keys ascending: 0 maps to Off, and 1e-6, a value just
    /// above zero, maps to a red flashing LED.
    /// </summary>
    static readonly SortedDictionary<double, LedValueEventArgs> GainCompensationLedThresholds;

    static readonly string compensatedGainFunctionName;

    static readonly string netIoMicGainFunctionName;

    static readonly string netIoMicGainCompPointFunctionName;

    static readonly string netIoPadFunctionName;

    static readonly string netIoPadAmountFunctionName;

    static readonly string netIoAutoPadFunctionName;

    /// <summary>
    /// Runs once, before the type is first used. It resolves the six function names from their
    /// parameter ids and initializes both ADC parameter scheme conversions, so every instance sees
    /// them ready.
    /// </summary>
    static InputSourceControlSectionParameterControllersBuilder()
    {
      GainCompensationDefaultLed = new LedValueEventArgs(LedStatus.RedFlashing, LedColourType.Red, LedColourType.Off);

      GainCompensationLedThresholds = new SortedDictionary<double, LedValueEventArgs>
      {
        {0, LedValueEventArgs.Off},
        {
          1e-6,
          new LedValueEventArgs(LedStatus.RedFlashing, LedColourType.RedOff, LedColourType.Off)
        },
      };

      compensatedGainFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.AchievedGain);
      netIoMicGainFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.NetIoMicGain);
      netIoMicGainCompPointFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
      netIoPadFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.NetIoPad);
      netIoPadAmountFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.NetIoPadAmount);
      netIoAutoPadFunctionName = DomainInvokerMemoryResolver.LoadEditor(InputSourceControlParameterId.NetIoAutoPadEngage);

      ChannelAdcParameterSchemeConversion.Init();
      TalkbackChannelAdcParameterSchemeConversion.Init();
    }

    public Dictionary<string, DisplayAs> DisplayAsByFunctionNameStem =>
      DomainInvokerMemoryResolver.CopyResource;

    /// <summary>
    /// These instance properties read static fields, so the names are computed once in the static
    /// constructor and shared by every instance.
    /// </summary>
    public string CompensatedGainFunctionName => compensatedGainFunctionName;

    public string NetIoMicGainFunctionName => netIoMicGainFunctionName;

    public string NetIoMicGainCompPointFunctionName => netIoMicGainCompPointFunctionName;

    public string NetIoPadFunctionName => netIoPadFunctionName;

    public string NetIoPadAmountFunctionName => netIoPadAmountFunctionName;

    public string NetIoAutoPadFunctionName => netIoAutoPadFunctionName;


    public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
    {
      // Every id below is built through toggleWindow, which is disposed when the method returns.
      // All id building, including the lazily built switch sequences, therefore has to finish
      // inside this block.
      using (var toggleWindow = new MemoryAttributeMemoryResolver(buildIdFromName, autoSection))
      {
        // Controllers are keyed by parameter id. The casts that follow require Gain to hold an
        // AnalogueGainParameterController and GainOffset a GainOffsetParameterController; the gain
        // controller is then handed the offsetter.
        var controllers = toggleWindow.ToggleWindowAndJoinDirectory();

        ((AnalogueGainParameterController) controllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(
          ((GainOffsetParameterController) controllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);

        // Wraps the latched GainAudition function so that a momentary panel control, named
        // "Momentary" plus the original name, can drive it.
        FunctionId gainAuditionFunctionId = toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.GainAudition);
        AssignerFunction gainAuditionMomentaryFunction =
          (new LatchToMomentarySwitch(gainAuditionFunctionId, $"Momentary{gainAuditionFunctionId.Name}", false, null, AssignerFunctionLocation.Panel)).MomentaryAssignerFunction;


        new PerRegularClearAllAttentionLedsFunction(toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.ClearAllAttentionLeds), ((AttentionParameterController ) controllers[InputSourceControlParameterId.Attention]));

        var familyAssignerFunction = new IoParametersFamilyAssignerFunction(toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.Family));


        var localOwnershipActionAssignerFunction = new LocalOwnershipActionAssignerFunction(
          toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.LocalOwnershipAction),
          ((LocalOwnershipStateParameterController) controllers[InputSourceControlParameterId.LocalOwnership]));

        // ToArray forces both iterators here, while toggleWindow is still live, and fixes a single
        // set of switch objects; enumerating again would build duplicates.
        var activeNetIoParameterSwitches = ActiveNetIoParameterSwitches.Build(toggleWindow.EnableAndJoinDirectory).ToArray();

        var conventionalToActiveSwitches = ConventionalToActiveSwitches.Build(toggleWindow.EnableAndJoinDirectory).ToArray();

        FunctionId compensationPointFunctionId =
          toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
        // Two panel switches step the active compensation point by +3 and −3; the string arrays
        // give their short names.
        var nudgeIncrement =
          new RealToDeltaSwitch(
            compensationPointFunctionId, $"NudgeIncrement{compensationPointFunctionId.Name}", new[] {"Inc"}, 3,
            AssignerFunctionLocation.Panel);
        var nudgeDecrement =
          new RealToDeltaSwitch(
            compensationPointFunctionId, $"NudgeDecrement{compensationPointFunctionId.Name}", new[] {"Dec"}, -3,
            AssignerFunctionLocation.Panel);

        FunctionId compensatingTrimFunctionId =
          toggleWindow.EnableAndJoinDirectory(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
        // Shows the active compensating trim as an LED, using the thresholds and default from the
        // static constructor. Its three names run from shortest to longest.
        var gainCompensationStatus = new RealToLed(
            compensatingTrimFunctionId,
            $"LedStatus{compensatingTrimFunctionId.Name}",
            new[] {"GCSt", "Gain Comp Status", "Gain Compensation Status"},
            GainCompensationLedThresholds,
            GainCompensationDefaultLed,
            AssignerFunctionLocation.Panel
          );

        // Output order is family, local ownership and momentary gain audition, then four NetIo
        // switches and four family switches, then increment, decrement and the status LED: 14
        // functions in all.
        supplementaryAssignerFunctions = Enumerables.Flatten(new IEnumerable<AssignerFunction>[]
        {
          new AssignerFunction[] {familyAssignerFunction, localOwnershipActionAssignerFunction, gainAuditionMomentaryFunction},
          activeNetIoParameterSwitches,
          conventionalToActiveSwitches,
          new AssignerFunction[] {nudgeIncrement.SwitchFunction, nudgeDecrement.SwitchFunction, gainCompensationStatus.LedFunction}
        }).ToArray();

        // Copied into an array before toggleWindow is disposed.
        return controllers.Values.ToArray();
      }
    }
  }

  /// <summary>
  /// MEF bootstrap part. Its constructor hooks MADI lock status, MADI redundancy control and
  /// Blacklight device announcements into the AudioEngine singleton, then starts Blacklight port
  /// updates.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  sealed class HardwareStatusBootstrap : IServerBootstrapComponent
  {
    [ImportingConstructor]
    private HardwareStatusBootstrap(MadiPortsSignalLockStatusListener signalLockStatusListener,
      MadiPortsRedundancyController redundancyController, BlacklightPortUpdatesHandler portUpdatesHandler,
      BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer)
    {
      AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = signalLockStatusListener.SignalLockUpdateHandler;
      AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = redundancyController.HardwareRangeRedundancyController;
      deviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
      // Called after the three hookups above, so the engine's handlers are already set when update
      // handling starts.
      portUpdatesHandler.StartHandlingUpdates();
    }
  }

  /// <summary>
  /// The shared creation policy gives one instance per MEF container; all host name behaviour comes
  /// from LocalHostNameProvider.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesLocalHostName))]
  public sealed class EmulatorServiceMemoryResolver : LocalHostNameProvider
  {
    /// <summary>
    /// ImportingConstructor lets MEF call this private constructor.
    /// </summary>
    [ImportingConstructor]
    private EmulatorServiceMemoryResolver()
    {
    }
  }

  /// <summary>
  /// Creates a DomainNameFunction for every numbered input and output domain of a primary MADI
  /// port, with ids derived from the port's assigner arguments.
  /// </summary>
  static class MadiPortDomainNames
  {
    /// <summary>
    /// A null port is ignored. Casting to MadiPortDriver yields the regularity and two numbers,
    /// which the out arguments write straight into the factory's fields for both id builders to
    /// read.
    /// </summary>
    public static void ProcessPort(MainDspCorePrimaryMadiPortDriver port)
    {
      FunctionIdFactory functionIdFactory = new FunctionIdFactory();
      if (port == null)
        return;
      ((MadiPortDriver) port).GetAssignerFunctionArguments(out functionIdFactory.regularity, out functionIdFactory.firstNumber, out functionIdFactory.secondNumber);
      MadiPortDomainNames.CreateDomainNameFunctions(
        port.MadiPortNetDomains.NumberedInputDomains,
        new Func<int, FunctionId>(functionIdFactory.BuildInputNameId));
      MadiPortDomainNames.CreateDomainNameFunctions(
        port.MadiPortNetDomains.NumberedOutputDomains,
        new Func<int, FunctionId>(functionIdFactory.BuildOutputNameId));
    }

    /// <summary>
    /// Numbers domains from 1 in sequence order. For example, the third domain gets number 3, the
    /// id "Input Name 3" or "Output Name 3", and the text "3".
    /// </summary>
    private static void CreateDomainNameFunctions(
      IEnumerable<Domain> domains,
      Func<int, FunctionId> buildId)
    {
      foreach (var numberedDomain in domains.Select(
                 (Func<Domain, int, DatabaseProviderMemoryResolver<Domain, int>>) ((domain, index) =>
                   new DatabaseProviderMemoryResolver<Domain, int>(domain, index + 1))))
      {
        FunctionId functionId = buildId(numberedDomain.number);
        // Invariant culture keeps the number text the same under every locale.
        var domainNameFunction = new DomainNameFunction(functionId, numberedDomain.number.ToString((IFormatProvider) CultureInfo.InvariantCulture));
        domainNameFunction.Domain = numberedDomain.domain;
        domainNameFunction.IsUserConfigurable = functionId.IsUserConfigurable();
      }
    }

    /// <summary>
    /// The input net regularities, InputNet and InputNet2, are not user configurable; every other
    /// regularity is.
    /// </summary>
    private static bool IsUserConfigurable(this FunctionId functionId)
    {
      int num;
      switch (functionId.Regularity)
      {
        case AssignerRegularity.InputNet:
        case AssignerRegularity.InputNet2:
          num = 0;
          break;
        default:
          num = 1;
          break;
      }
      return num != 0;
    }

    /// <summary>
    /// MEF export through which a primary MADI port is handed to ProcessPort via
    /// IControlsMadiPorts.
    /// </summary>
    [Export(typeof(IControlsMadiPorts))]
    private class MadiPortsController :
      IControlsMadiPorts
    {
      void IControlsMadiPorts.ProcessPort(
        MainDspCorePrimaryMadiPortDriver port)
      {
        MadiPortDomainNames.ProcessPort(port);
      }
    }

    /// <summary>
    /// Holds the port's assigner arguments so that method groups over its instance methods can
    /// serve as Func&lt;int, FunctionId&gt;. Each id takes the field values current at the moment
    /// it is built.
    /// </summary>
    private sealed class FunctionIdFactory
    {
      public PRIRORA.NetworkTypes.AssignerRegularity regularity;
      public int firstNumber;
      public int secondNumber;

      public FunctionIdFactory()
      {
      }

      internal FunctionId BuildInputNameId(int index)
      {
        return new FunctionId(string.Concat((object) "Input Name ", (object) index), this.regularity,
          firstNumber, secondNumber);
      }

      internal FunctionId BuildOutputNameId(int index)
      {
        return new FunctionId(string.Concat((object) "Output Name ", (object) index), this.regularity,
          firstNumber, secondNumber);
      }
    }
  }
}
