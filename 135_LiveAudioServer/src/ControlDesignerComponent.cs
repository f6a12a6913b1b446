/*
 * Startup wiring for the live audio server and the assigner forwarding functions for input source
 * parameters. CloseActivator registers the local host provider, initialises the core components
 * importer and tag registry, and installs lazy factories for the core and Dante IO initialisers.
 * DeviceLayoutGroupAttribute maps each device origin to a grouping id.
 * EditorDictionaryGroupAttribute and ImageEditorGroupAttribute each yield one forwarding function
 * per "Active" parameter. Each function is controlled by the NetIoAnalogueMicInputMode id and
 * lists two destination ids, picked by an index computed from the incoming event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using LiveAudioServer.IO;

namespace LiveAudioServer {
  internal static class ControlDesignerGroupAttribute {
    /// <summary>
    /// Order matters: GlobalTagsRegistry is initialised only after
    /// CoreComponentsImporter.Initialise, and both initialiser families come after it. The lambdas
    /// defer creating each group object until a factory is invoked.
    /// </summary>
    internal static void CloseActivator() {
      Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new FunctionQueueGroupAttribute());
      CoreComponentsImporter.Initialise();
      CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
      var initialiserFactories =
        new CoreComponentsInitialiserFactories(
          () => new DiskTableGroupAttribute());

      var initialiserFactories2 = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(
        () => new RegistryServiceGroupAttribute(),
        () => new DomainDictionaryGroupAttribute(),
        () => new DeviceLayoutGroupAttribute());

      CoreComponentsInitialiser.Init(initialiserFactories);
      PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(initialiserFactories2);
      // The lambda reads AudioEngine.Instance and copies the connector indices each time the
      // builder func is called, not when it is registered.
      DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new MenuItemEditorGroupAttribute(
        AudioEngine.DanteMadiConnectorIndices.ToArray(),
        ConsoleSampleRateStatus.Instance,
        AudioEngine.Instance.DanteBrooklynSrcController,
        AudioEngine.Instance.DanteSampleRatePushHandler));
    }
  }

  internal sealed class DeviceLayoutGroupAttribute : IProvidesGroupingIds {
    private static readonly GroupingID ConfiguredNetworkIoGroupingId = new GroupingID("Configured Network IO");

    /// <summary>
    /// Both configured origins share one "Configured Network IO" grouping id. Default devices use
    /// the provider's default id. Unknown throws NotSupportedException and any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin) {
      switch (deviceOrigin) {
        case DeviceOrigin.Unknown:
          throw new NotSupportedException("Unknown device origin is not supported");
        case DeviceOrigin.ConfiguredSoftwareDevice:
        case DeviceOrigin.ConfiguredHardwareDevice:
          return ConfiguredNetworkIoGroupingId;
        case DeviceOrigin.DefaultDevice:
          return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
        default:
          throw new ArgumentOutOfRangeException("deviceOrigin");
      }
    }
  }

  internal sealed class EditorDictionaryGroupAttribute {
    /// <summary>
    /// Analogue maps to 0 and Madi to 1. These indices match the positions in each destination
    /// array of ActiveParameterTargets.
    /// </summary>
    private static readonly Dictionary<Families, int> MicInputModeIndexByFamily =
      new Dictionary<Families, int> {
        {Families.Analogue, 0},
        {Families.Madi, 1}
      };

    /// <summary>
    /// Each key is an active source parameter. Its two-element array lists the destinations for
    /// index 0 and index 1. For example, ActivePad maps to Pad at 0 and NetIoPad at 1.
    /// </summary>
    private static readonly
      Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
      ActiveParameterTargets = new Dictionary
        <InputSourceControlParameterId, InputSourceControlParameterId[]> {
          {
            InputSourceControlParameterId.ActiveGain,
            new[] {
              InputSourceControlParameterId.Gain,
              InputSourceControlParameterId.ActiveNetIoGain
            }
          }, {
            InputSourceControlParameterId.ActivePad,
            new[] {
              InputSourceControlParameterId.Pad,
              InputSourceControlParameterId.NetIoPad
            }
          }, {
            InputSourceControlParameterId.ActiveHighGainSensitivity,
            new[] {
              InputSourceControlParameterId.HighSensitivity,
              InputSourceControlParameterId.NetIoAnalogueMicInputMode
            }
          }, {
            InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
            new[] {
              InputSourceControlParameterId.HpfIn,
              InputSourceControlParameterId.LimiterIn
            }
          }
        };

    /// <summary>
    /// A family missing from the table falls back to 0. So Madi gives 1 (NetIoPad for ActivePad),
    /// while Analogue or any other family gives 0 (Pad).
    /// </summary>
    private static int FamilyToIndex(EnumValueEventArgs<Families> args) =>
      DictionaryHelperFunctions.TryGetValueOrDefault(MicInputModeIndexByFamily, args.EnumValue, 0);

    /// <summary>
    /// Lazy iterator: buildFunctionId runs only during enumeration. It yields one function per
    /// table entry, in the dictionary's enumeration order, and all of them share one controlling id
    /// and one index delegate.
    /// </summary>
    public static IEnumerable<AssignerFunction> DeployControl(
      Func<InputSourceControlParameterId, FunctionId> buildFunctionId) {
      var micInputModeId = buildFunctionId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
      var toIndex = new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>.ValueEventArgsToIndex(FamilyToIndex);
      foreach (var kvp in ActiveParameterTargets) {
        var sourceId = buildFunctionId(kvp.Key);
        var destinationIds = kvp.Value.Select(buildFunctionId).ToArray();
        yield return new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>(
          sourceId,
          micInputModeId,
          AssignerFunctionLocation.Runtime,
          toIndex,
          AssignerFunctionLocation.Runtime,
          destinationIds);
      }
    }
  }

  internal sealed class ImageEditorGroupAttribute {
    /// <summary>
    /// Same layout as ActiveParameterTargets: index 0 selects the line-gain destination and index 1
    /// the mic-gain destination for each active Net IO parameter.
    /// </summary>
    private static readonly
      Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> ActiveNetIoParameterTargets =
        new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> {
          {
            InputSourceControlParameterId.ActiveNetIoGain,
            new[] {
              InputSourceControlParameterId.NetIoLineGain,
              InputSourceControlParameterId.NetIoMicGain
            }
          }, {
            InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
            new[] {
              InputSourceControlParameterId.NetIoLineGainCompensationPoint,
              InputSourceControlParameterId.NetIoMicGainCompensationPoint
            }
          }, {
            InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
            new[] {
              InputSourceControlParameterId.NetIoLineGainCompensatingTrim,
              InputSourceControlParameterId.NetIoMicGainCompensatingTrim
            }
          }, {
            InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
            new[] {
              InputSourceControlParameterId.ResetNetIoLineGainCompensation,
              InputSourceControlParameterId.ResetNetIoMicGainCompensation
            }
          }
        };

    public static IEnumerable<AssignerFunction> ClearServer(
      Func<InputSourceControlParameterId, FunctionId> buildFunctionId) {
      var micInputModeId = buildFunctionId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
      // Only LedStatus.On1 gives 1, which selects the mic destination. Every other LED status
      // gives 0, which selects the line destination.
      var toIndex = new FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex(e => e.LedStatus == LedStatus.On1 ? 1 : 0);
      foreach (var kvp in ActiveNetIoParameterTargets) {
        var sourceId = buildFunctionId(kvp.Key);
        var destinationIds = kvp.Value.Select(buildFunctionId).ToArray();
        yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(
          sourceId,
          micInputModeId,
          AssignerFunctionLocation.Runtime,
          toIndex,
          AssignerFunctionLocation.Runtime,
          destinationIds);
      }
    }
  }
}
