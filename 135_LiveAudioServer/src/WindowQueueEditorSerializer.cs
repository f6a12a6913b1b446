/*
 * Builds one parameter controller for each input-source parameter identifier that carries a
 * mapping-key attribute, and resolves the function identifiers those controllers are built from.
 * The static parameterMappingKeys table is read once from the enum attributes.
 * ReduceStoreAndReplaceBuilder walks that table, creates each controller through
 * CreateParameterController and stamps it with its mapping key. Function identifiers come from the
 * injected provider, called with an optional prefix followed by the name PublishSelection gives
 * the parameter. Disposal clears the provider, so resolving identifiers afterwards throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LiveAudioServer.IO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  internal sealed class WindowQueueEditorSerializer : DisposableObject
  {
    #region Construction, Finalization, and Disposal

    public WindowQueueEditorSerializer(Func<string, FunctionId> functionIdProvider, AutoSection autoSection)
    {
      this.functionIdProvider = functionIdProvider;
      this.autoSection = autoSection;
    }

    #endregion Construction, Finalization, and Disposal
    
    #region Instance Fields

    /// <summary>
    /// Not readonly, because Dispose sets it to null.
    /// </summary>
    Func<string, FunctionId> functionIdProvider;
    readonly AutoSection autoSection;

    #endregion Instance Fields

    #region Instance Properties

    /// <summary>
    /// Built once per type: each enum entry is paired with its ParameterMappingKeyAttribute,
    /// entries without the attribute are dropped, and the key comes from the attribute applied to
    /// that entry.
    /// </summary>
    static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey>
      parameterMappingKeys = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
      .Where(entry => entry.Value != null)
      .ToDictionary(entry => entry.Key,
        entry => entry.Value.GetParameterMappingKey(entry.Key));

    #region Definition

    /// <summary>
    /// Each array is handed to the matching grouped gain controller as its set of names for a
    /// compensation point or trim parameter.
    /// </summary>
    static readonly string[] micGainCompensationPointNames =
      {
        "MGCP",
        "Mic Gain Comp Pt",
        "Mic Gain Compensation Point"
      },
      micGainCompensatingTrimNames =
      {
        "MGCT",
        "Mic Gain Comp Trim",
        "Mic Gain Compensating Trim"
      },
      lineGainCompensationPointNames =
      {
        "LGCP",
        "Line Gain Comp Pt",
        "Line Gain Compensation Point"
      },
      lineGainCompensatingTrimNames =
      {
        "LGCT",
        "Line Gain Comp Trim",
        "Line Gain Compensating Trim"
      };
    /// <summary>
    /// Asserts that the static table was initialised before it is enumerated.
    /// </summary>
    static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeys
    {
      get
      {
        var keys = parameterMappingKeys;
        PriroraAssert.Assert(keys != null);

        return keys;
      }
    }

    #endregion Definition

    #endregion Instance Properties

    #region Instance Methods

    /// <summary>
    /// Each call builds new controllers. An identifier that has the attribute but no case in
    /// CreateParameterController throws ArgumentException and aborts the whole dictionary.
    /// </summary>
    public Dictionary<InputSourceControlParameterId, ParameterController> ReduceStoreAndReplaceBuilder() { return MappingKeys.ToDictionary(entry => entry.Key, CreateMappedParameterController); }

    public FunctionId OpenOptionsAndReplaceBuilder(InputSourceControlParameterId parameterId, string prefix)
    {
      // A null or empty prefix adds nothing. For example, the prefix "PressHold." yields
      // "PressHold." followed by the parameter's published name.
      var functionId = functionIdProvider((string.IsNullOrEmpty(prefix) ? string.Empty : prefix) + ReferenceTreeEditorSerializer.PublishSelection(parameterId));
      // A null result from the provider is only asserted, not handled.
      PriroraAssert.Assert(functionId != null);

      return functionId;
    }

    /// <summary>
    /// Resolves the identifier with no prefix; this is the primary identifier every controller
    /// receives.
    /// </summary>
    public FunctionId OpenOptionsAndReplaceBuilder(InputSourceControlParameterId parameterId)
    {
      return OpenOptionsAndReplaceBuilder(parameterId, string.Empty);
    }

    #endregion Instance Methods

    /// <summary>
    /// The function identifier is resolved before the switch, so even an unsupported identifier
    /// calls the provider before throwing.
    /// </summary>
    ParameterController CreateParameterController(InputSourceControlParameterId parameterId)
    {
      var functionId = OpenOptionsAndReplaceBuilder(parameterId);

      switch (parameterId)
      {
        case InputSourceControlParameterId.Attention:
          return new AttentionParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.PhantomPower:
          return new PhantomPowerParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.Mute:
          return new MuteParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.Gain:
          return new AnalogueGainParameterController(functionId,
            autoSection);

        // GainOffset, AchievedGain, both clip flags and OwnerName are built without autoSection.
        case InputSourceControlParameterId.GainOffset:
          return new GainOffsetParameterController(functionId);

        case InputSourceControlParameterId.AchievedGain:
          return new AchievedGainParameterController(functionId);

        case InputSourceControlParameterId.HighSensitivity:
          // HighSensitivity also receives the name of a second identifier, resolved with the
          // "PressHold." prefix.
          return new HighGainSensitivityParameterController(functionId,
            autoSection,
            OpenOptionsAndReplaceBuilder(parameterId, "PressHold.").Name);

        case InputSourceControlParameterId.Pad:
          return new LiveMicAmpPadParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.HpfIn:
          return new HpfInParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoMicGain:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            autoSection,
            micGainCompensationPointNames);

        // Both compensating-trim controllers pass default in place of autoSection, unlike the
        // matching compensation-point controllers.
        case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            default,
            micGainCompensatingTrimNames);

        case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
          return new ResetGainCompensationParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoLineGain:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            autoSection,
            lineGainCompensationPointNames);

        case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
          return new GroupedFloatAnalogueGainParameterController(functionId,
            default,
            lineGainCompensatingTrimNames);

        case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
          return new ResetGainCompensationParameterController(functionId,
            autoSection);

        // Both clip-flag parameters use the same controller type and differ only in their function
        // identifier.
        case InputSourceControlParameterId.UncompensatedSignalClipFlag:
          return new LatchedSignalClipFlagParameterController(functionId);

        case InputSourceControlParameterId.CompensatedSignalClipFlag:
          return new LatchedSignalClipFlagParameterController(functionId);

        case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
          return new DanteMicModeParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoAutoPadEngage:
          return new AutoPadParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.NetIoPad:
          return new PadParameterController(functionId,
            autoSection);

        // PadAmount also receives default rather than autoSection.
        case InputSourceControlParameterId.NetIoPadAmount:
          return new PadAmountParameterController(functionId,
            default);

        case InputSourceControlParameterId.LimiterIn:
          return new LimiterParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.LimiterActive:
          return new LimiterActiveParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.GainAudition:
          return new AuditionParameterController(functionId,
            autoSection);

        case InputSourceControlParameterId.OwnerName:
          return new GroupedOwnerNameParameterController(functionId);

        case InputSourceControlParameterId.LocalOwnership:
          return new GroupedLocalOwnershipStateParameterController(functionId,
            autoSection);

        default:
          // The exception message is the literal text "parameterId", not the value passed in.
          throw new ArgumentException("parameterId");
      }
    }

    #region Overrides of DisposableObject

    #region Instance Methods

    /// <summary>
    /// The provider is cleared only on an explicit dispose, and the finally block makes sure the
    /// base disposal always runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
          functionIdProvider = null;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #endregion Instance Methods

    #endregion Overrides of DisposableObject

    ParameterController CreateMappedParameterController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry)
    {
      var controller = CreateParameterController(entry.Key);
      // The mapping key is assigned after construction, so no controller constructor can see it.
      controller.MappingKey = entry.Value;

      return controller;
    }
  }
}
