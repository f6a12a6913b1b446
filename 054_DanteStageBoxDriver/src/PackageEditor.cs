/*
 * Drives compensated audio input channels. Each instance wraps one input on a slot and owns a
 * single gain adjustment handler that links the gain trim and auto-gain-trim result parameters.
 * The static factory creates a numbered run of channels that all share the Dante transmit starting
 * offset, and that offset is added to each base channel number. Naming is handled by the base
 * class through the identifier parameter.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using SolteRen.Browsing;
  using PRIRORA.DanteStageBox.Driver.Construction;
  using PRIRORA.WelveZo.Ownership;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership;
  using PRIRORA.UtilsLib;
  using CompensatedAudioInputChannelParameterId =
      PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId;

  using LatchingFlagDeviceParameter=PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter;

  using GainAdjustmentHandler=PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler;

  using SwitchDeviceParameter=PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter;
  using GainDeviceParameter=PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter;
  internal sealed class PackageEditor : ToolboxQueue<CompensatedAudioInputChannelParameterId>, EditorHelper {
    private readonly PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler gainAdjustmentHandler;
    /// <summary>
    /// Zero until set; the factory sets it in an object initializer, which runs after the
    /// constructor, so reads inside the constructor see zero.
    /// </summary>
    private uint compensatedChannelsOffset;

    private PackageEditor(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder):base(
        slot, number,
        parameterRangeBuilder, true) {

      // The handler takes the gain trim and auto-gain-trim result parameters in that order, plus
      // the mic gain range configurator; both getters assert the parameter exists.
      gainAdjustmentHandler = new PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler(
          new List<DecibelValueDeviceParameter>() {EnableTemplateAndClonePane, CompensatedGain},
          PRIRORA.DanteStageBox.MicGain.ConfigureMicGainRange, null);

      // Registers the auto gain trim switch and the negative-result switch with the handler's
      // channel gain range.
      gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(AutoGainTrim, -20f, AutoGainTrimResultNegative);

      // Writes the initial name into the identifier parameter; no browsing channel has been
      // assigned at this point.
      RefreshName();
    }
    public PRIRORA.TempestDante.IODevice.Control.
      GainDeviceParameter EnableTemplateAndClonePane {
      get {
        GainDeviceParameter parameter = GetDeviceParameter<GainDeviceParameter>(
            CompensatedAudioInputChannelParameterId.GainTrim);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    private CompensatedGainDeviceParameter CompensatedGain {
      get {
        CompensatedGainDeviceParameter parameter = GetDeviceParameter<CompensatedGainDeviceParameter>(
            CompensatedAudioInputChannelParameterId.
                AutoGainTrimResult);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }
    /// <summary>
    /// Yields exactly one handler, so BuildMemory configures this channel's gain range once per
    /// call.
    /// </summary>
    IEnumerable<PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler> EditorHelper.
        InsertFormAndClonePane {
      get {
        yield return gainAdjustmentHandler;
      }
    }

    /// <summary>
    /// Takes no action for this channel; the auto-pad switch reaches it only through the handler's
    /// ConfigureDeviceGainRangeModifiers call made by BuildMemory.
    /// </summary>
    void EditorHelper.GenerateViewAndClonePane(SwitchDeviceParameter autoPadEnable) {
    }

    private SwitchDeviceParameter AutoGainTrim {
      get {
        SwitchDeviceParameter parameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.AutoGainTrim);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    private SwitchDeviceParameter AutoGainTrimResultNegative {
      get {
        SwitchDeviceParameter parameter = GetDeviceParameter<SwitchDeviceParameter>(
            CompensatedAudioInputChannelParameterId.
                AutoGainTrimResultNegative);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }

    public uint CompensatedChannelsOffset {
      get { return compensatedChannelsOffset; }
      set { compensatedChannelsOffset = value; }
    }
    /// <summary>
    /// Adds the offset to the base channel number. Example: base 3 with offset 16 gives 19. The sum
    /// is computed as uint, and in an unchecked context the cast keeps only its low 16 bits.
    /// </summary>
    public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber+CompensatedChannelsOffset);

    #region Overrides of ToolboxQueue<PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId>
    protected override StringDeviceParameter ToggleFileAndClonePane {
      get {
        StringDeviceParameter parameter = GetDeviceParameter
            <StringDeviceParameter>(
                PRIRORA.DanteStageBox.
                    CompensatedAudioInputChannelParameterId.Identifier);
        PriroraAssert.Assert(parameter != null);
        return parameter;
      }
    }
    #endregion

    public IEnumerable<LatchingFlagDeviceParameter> CloneOutlineAndClonePane {
      get {
        yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAudioInputChannelParameterId.UnitStatus);
      }
    }

    public override SeverityTraceSource Trace => trace;

    /// <summary>
    /// Builds count channels numbered 1 to count, each with its offset set to the transmit range's
    /// starting offset. Example: count 4 with a starting offset of 8 gives numbers 1 to 4, each
    /// reporting its base channel number plus 8. A count of 0 yields an empty array.
    /// </summary>
    public static PackageEditor[] UpdateNodeAndClonePane(ResourceImporter resources, Slot slot, ushort count, DanteChannelRanges danteChannelRange) {
      PriroraAssert.Assert(resources!=null, "resources != null");
      PriroraAssert.Assert(slot!=null, "slot != null");
      PriroraAssert.Assert(danteChannelRange!=null, "danteChannelRange != null");
      uint offset = danteChannelRange.TxChannels.StartingOffset;
      PackageEditor[] retVal = Enumerable.Range(1, (int)count).
                 Select(number => new PackageEditor(slot, number, resources.ParameterRangeBuilder){CompensatedChannelsOffset = offset}).ToArray();
      PriroraAssert.Assert(retVal.Length==count, "retVal.Length == count");
      PriroraAssert.Assert(PriroraAssert.ForAll(retVal, obj => obj != null), "One or more result entries are null.");
      return retVal;
    }

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource(
        "DanteStageBox.Driver.CompensatedInputChannelDriver");
  }
}
