/*
 * Builds one ParameterController for each input source control parameter that has a parameter
 * mapping key attribute. The parameter id picks the controller type, and each controller is tagged
 * with its mapping key. BuildControllers goes through the static key table, CreateMappedController
 * and CreateController. GetFunctionId looks up each function id by the parameter's enum name
 * through the provider passed in. Most controllers also receive the factory's AutoSection. After
 * disposal the provider is null, so BuildControllers and GetFunctionId throw
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  // Creates the controllers for an input Channel's control parameters
  sealed class InputChannelSingleControllerFactory : DisposableObject
  {
    /// <summary>
    /// Not readonly because Dispose sets it to null.
    /// </summary>
    private Func<string, FunctionId> functionIdProvider;
    /// <summary>
    /// Passed to most controllers, but the compensating trim and pad amount controllers receive
    /// default(AutoSection) instead.
    /// </summary>
    private readonly AutoSection autoSection;

    public InputChannelSingleControllerFactory(Func<string, FunctionId> functionIdProvider, AutoSection autoSection)
    {
      this.functionIdProvider = functionIdProvider;
      this.autoSection = autoSection;
    }

    /// <summary>
    /// Built once per type from the enum's attributes. Each key is an enum entry and each value
    /// comes from calling that entry's attribute with the entry itself. Entries without the
    /// attribute are filtered out, so they never get a controller.
    /// </summary>
    private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys =
      AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
        .Where(kv => kv.Value != null)
        .ToDictionary(kv => kv.Key, kv => kv.Value.GetParameterMappingKey(kv.Key));

    /// <summary>
    /// Short, medium and long forms of each name, passed to the grouped float gain controllers of
    /// the compensation point and compensating trim parameters.
    /// </summary>
    private static readonly string[] micGainCompensationPointNames = { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
    private static readonly string[] micGainCompensatingTrimNames = { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
    private static readonly string[] lineGainCompensationPointNames = { "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point" };
    private static readonly string[] lineGainCompensatingTrimNames = { "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim" };

    /// <summary>
    /// Exposes the static table behind an assertion that it was initialised.
    /// </summary>
    private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappedParameters
    {
      get
      {
        var keys = mappingKeys;
        PriroraAssert.Assert(keys != null);
        return keys;
      }
    }

    /// <summary>
    /// Keys come from a dictionary, so ToDictionary sees no duplicates. If any mapped id has no
    /// case in CreateController, the ArgumentException stops the whole build.
    /// </summary>
    public Dictionary<InputSourceControlParameterId, ParameterController> BuildControllers()
    {
      return MappedParameters.ToDictionary(kv => kv.Key, CreateMappedController);
    }

    /// <summary>
    /// The provider receives the enum entry's name, so InputSourceControlParameterId.Gain is looked
    /// up as "Gain"; the assertion catches a provider that returns null.
    /// </summary>
    public FunctionId GetFunctionId(InputSourceControlParameterId parameterId)
    {
      FunctionId functionId = functionIdProvider(InputSourceParameterNames.ToParameterName(parameterId));
      PriroraAssert.Assert(functionId != null);
      return functionId;
    }

    /// <summary>
    /// The function id is fetched before the switch, so an unmapped name triggers the assertion
    /// even for an id that has no case.
    /// </summary>
    private ParameterController CreateController(InputSourceControlParameterId parameterId)
    {
      FunctionId functionId = GetFunctionId(parameterId);
      switch (parameterId)
      {
        case InputSourceControlParameterId.Attention:
          return new PRIRORA.ConsoleIO.Control.AttentionParameterController(functionId, autoSection);
        case InputSourceControlParameterId.PhantomPower:
          return new PRIRORA.ConsoleIO.Control.PhantomPowerParameterController(functionId, autoSection);
        case InputSourceControlParameterId.Mute:
          return new PRIRORA.ConsoleIO.Control.MuteParameterController(functionId, autoSection);
        case InputSourceControlParameterId.Gain:
          return new AnalogueGainParameterController(functionId, autoSection);
        case InputSourceControlParameterId.GainOffset:
          return new GainOffsetParameterController(functionId);
        case InputSourceControlParameterId.AchievedGain:
          return new AchievedGainParameterController(functionId);
        case InputSourceControlParameterId.HighSensitivity:
          return new PRIRORA.ConsoleIO.Control.HighGainSensitivityParameterController(functionId, autoSection);
        case InputSourceControlParameterId.Pad:
          return new PRIRORA.ConsoleIO.Control.LiveMicAmpPadParameterController(functionId, autoSection);
        case InputSourceControlParameterId.HpfIn:
          return new PRIRORA.ConsoleIO.Control.HpfInParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoMicGain:
          // Plain mic gain uses the constructor without names; the compensation point and trim
          // variants below pass their name arrays.
          return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
          return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, micGainCompensationPointNames);
        case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
          // The compensating trim gets default(AutoSection) rather than the factory's AutoSection,
          // as does its line counterpart.
          return new GroupedFloatAnalogueGainParameterController(functionId, default(AutoSection), micGainCompensatingTrimNames);
        case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
          return new PRIRORA.ConsoleIO.Control.ResetGainCompensationParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoLineGain:
          return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
          return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, lineGainCompensationPointNames);
        case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
          return new GroupedFloatAnalogueGainParameterController(functionId, default(AutoSection), lineGainCompensatingTrimNames);
        case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
          return new PRIRORA.ConsoleIO.Control.ResetGainCompensationParameterController(functionId, autoSection);
        // The uncompensated and compensated clip flags use the same controller type with different
        // function ids.
        case InputSourceControlParameterId.UncompensatedSignalClipFlag:
          return new PRIRORA.ConsoleIO.Control.LatchedSignalClipFlagParameterController(functionId);
        case InputSourceControlParameterId.CompensatedSignalClipFlag:
          return new PRIRORA.ConsoleIO.Control.LatchedSignalClipFlagParameterController(functionId);
        case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
          return new PRIRORA.TempestDante.IODevice.GenericControl.DanteMicModeParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoAutoPadEngage:
          return new PRIRORA.ConsoleIO.Control.AutoPadParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoPad:
          return new PRIRORA.ConsoleIO.Control.PadParameterController(functionId, autoSection);
        case InputSourceControlParameterId.NetIoPadAmount:
          // Pad amount, unlike the other pad controllers, gets default(AutoSection).
          return new PRIRORA.ConsoleIO.Control.PadAmountParameterController(functionId, default(AutoSection));
        case InputSourceControlParameterId.LimiterIn:
          return new PRIRORA.ConsoleIO.Control.LimiterParameterController(functionId, autoSection);
        case InputSourceControlParameterId.LimiterActive:
          return new PRIRORA.ConsoleIO.Control.LimiterActiveParameterController(functionId, autoSection);
        case InputSourceControlParameterId.GainAudition:
          return new PRIRORA.ConsoleIO.Control.AuditionParameterController(functionId, autoSection);
        case InputSourceControlParameterId.OwnerName:
          return new PRIRORA.TempestDante.IODevice.GenericControl.GroupedOwnerNameParameterController(functionId);
        case InputSourceControlParameterId.LocalOwnership:
          return new PRIRORA.TempestDante.IODevice.GenericControl.GroupedLocalOwnershipStateParameterController(functionId, autoSection);
        default:
          // The exception message is the literal text "parameterId", not the value that was
          // passed.
          throw new ArgumentException("parameterId");
      }
    }

    /// <summary>
    /// Only managed disposal clears the provider; the finally block makes sure base disposal runs
    /// whatever happens.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          functionIdProvider = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    private ParameterController CreateMappedController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> mappedParameter)
    {
      ParameterController controller = CreateController(mappedParameter.Key);
      // Stores the attribute-derived key on the controller after construction, since no
      // constructor in the switch takes it.
      controller.MappingKey = mappedParameter.Value;
      return controller;
    }
  }
}
