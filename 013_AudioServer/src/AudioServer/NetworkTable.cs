/*
 * Builds and drives the controls of one ambisonics decoder block: input ordering and
 * normalisation, roll, pitch and yaw, output target, multi-speaker decoder type, and the binaural
 * virtual speaker array, HRTF data and shelf frequency. The constructor registers each control
 * with StoreFunction, builds a cycle switch and one switch per value for each enum-valued control,
 * then works out which controls and switches are valid. DisposeMenu obtains a decoder from
 * AddCommand.AmbisonicsDecoders and SaveFunction hands it back. Each handler copies one current
 * control value into that decoder under a lock on cancelList. Two cross-rules tie the binaural
 * choices together: 3D speaker arrays need MitCompact HRTF data, and the FHK Neumann HRTF switch
 * needs a non-3D array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class NetworkTable : BitmapSettings, RegistryEventArgs
  {
    /// <summary>
    /// Each of these ten controls is created once in the constructor. Roll, pitch and yaw are read
    /// through CurrentRealValue and the other seven through CurrentEnumValue.
    /// </summary>
    private readonly StreamLoader inputOrderFunction;
    private readonly FunctionCollection inputNormFunction;
    private readonly FormSettings rollFunction;
    private readonly BookmarkSite pitchFunction;
    private readonly FormStack yawFunction;
    private readonly AmbisonicsDecoderOutputTargetFunction outputTargetFunction;
    private readonly ComponentTree multiSpeakerDecTypeFunction;
    private readonly ActionStack virtualSpeakerArrayFunction;
    private readonly FormQueue hrtfDataFunction;
    private readonly MemoryInvoker shelfFreqFunction;

    /// <summary>
    /// Assigned only inside CreateSwitches, to the switch built for
    /// AmbisonicsBinauralHrtfData.FhkNeumannKu100.
    /// </summary>
    private AssignerFunction fhkNeumannSwitch;

    /// <summary>
    /// Filled by CreateSwitches with the switch of every virtual speaker array value whose
    /// IsThreeDimensional returns true. UpdateHrtfVM gives all of them the same validity at once.
    /// </summary>
    private readonly List<AssignerFunction> threeDimensionalSwitches;

    /// <summary>
    /// Receives one Verbose event each time a handler writes a value into the decoder.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AmbisonicsDecBlock");

    /// <summary>
    /// The ordering and normalisation legends each hold a single ToDescription label. The literal
    /// arrays below run from the shortest label to the longest, for example "Hor4", "Horizontal 4",
    /// "Horizontal Regular 4".
    /// </summary>
    private static readonly string[] acnLegends = { AmbisonicsComponentOrdering.AmbisonicChannelNumber.ToDescription() };
    private static readonly string[] fumaLegends = { AmbisonicsComponentOrdering.FurseMalham.ToDescription() };
    private static readonly string[] sn3dLegends = { AmbisonicsNormalisation.SemiNormalised3D.ToDescription() };
    private static readonly string[] n3dLegends = { AmbisonicsNormalisation.Normalised3D.ToDescription() };
    /// <summary>
    /// Returned for AmbisonicsNormalisation.FurseMalham, not for the component ordering of the same
    /// name.
    /// </summary>
    private static readonly string[] maxNLegends = { AmbisonicsNormalisation.FurseMalham.ToDescription() };
    private static readonly string[] multiSpeakerLegends = { "MSpk", "Multi-Speaker" };
    private static readonly string[] binauralLegends = { "Bin", "Binaural" };
    private static readonly string[] emigratorLegends = { "Emi", "Emigrator" };
    private static readonly string[] decoproLegends = { "Pro", "Decopro" };
    private static readonly string[] wigwareLegends = { "Wig", "Wigware" };
    private static readonly string[] horizontal4Legends = { "Hor4", "Horizontal 4", "Horizontal Regular 4" };
    private static readonly string[] horizontal8Legends = { "Hor8", "Horizontal 8", "Horizontal Regular 8" };
    private static readonly string[] horizontal12Legends = { "Hr12", "Horizontal 12", "Horizontal Regular 12" };
    private static readonly string[] horizontal24Legends = { "Hr24", "Horizontal 24", "Horizontal Regular 24" };
    private static readonly string[] regular3D6Legends = { "3D 6", "3D Regular 6", "3D Regular 6 (Octahedron)" };
    private static readonly string[] regular3D8Legends = { "3D 8", "3D Regular 8", "3D Regular 8 (Cube)" };
    private static readonly string[] regular3D12Legends = { "3D12", "3D Regular 12", "3D Regular 12 (Icosahedron)" };
    private static readonly string[] mitCompactLegends = { "MIT", "MIT Compact" };
    private static readonly string[] fhkNeumannLegends = { "FHK", "FHK Neumann", "FHK Neumann KU 100" };
    /// <summary>
    /// Holds the two patterns "{0}" and "{0}Hz". The shelf-frequency LegendsFor overload asks it
    /// for legends built from the centre frequency in hertz.
    /// </summary>
    private static readonly FormattedLegendCache shelfFreqLegends = new FormattedLegendCache(new[] { "{0}", "{0}Hz" });

    /// <summary>
    /// Order matters: the list is created first, then each control is stored, then the switches are
    /// built, then validity is set. The base class gets LedColourType.Yellow and two false flags.
    /// </summary>
    public NetworkTable(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength)
      : base(nameToken, reasonCount, syncObjectLength, LedColourType.Yellow, false, false)
    {
      // Must exist before CreateSwitches adds the 3D array switches to it.
      threeDimensionalSwitches = new List<AssignerFunction>();
      
      // The two input-format controls are the only ones also passed AutoSection.
      StoreFunction(inputOrderFunction = new StreamLoader("AmbisonicsDecoderInputOrder", nameToken, reasonCount, 0, this, AutoSection));
      StoreFunction(inputNormFunction = new FunctionCollection("AmbisonicsDecoderInputNorm", nameToken, reasonCount, 0, this, AutoSection));
      
      // Roll, pitch and yaw hold real values, which the handlers cast to float.
      StoreFunction(rollFunction = new FormSettings("AmbisonicsDecoderRoll", nameToken, reasonCount, 0, this));
      StoreFunction(pitchFunction = new BookmarkSite("AmbisonicsDecoderPitch", nameToken, reasonCount, 0, this));
      StoreFunction(yawFunction = new FormStack("AmbisonicsDecoderYaw", nameToken, reasonCount, 0, this));
      
      StoreFunction(outputTargetFunction = new AmbisonicsDecoderOutputTargetFunction("AmbisonicsDecoderOutputTarget", nameToken, reasonCount, 0, this));
      StoreFunction(multiSpeakerDecTypeFunction = new ComponentTree("AmbisonicsDecoderMultiSpeakerDecType", nameToken, reasonCount, 0, this));
      
      StoreFunction(virtualSpeakerArrayFunction = new ActionStack("AmbisonicsDecoderBinauralVirtualSpeakerArray", nameToken, reasonCount, 0, this));
      StoreFunction(hrtfDataFunction = new FormQueue("AmbisonicsDecoderBinauralHrtfData", nameToken, reasonCount, 0, this));
      StoreFunction(shelfFreqFunction = new MemoryInvoker("AmbisonicsDecoderBinauralShelfFreq", nameToken, reasonCount, 0, this));

      // This must come after every StoreFunction call and before the validity updates below.
      // UpdateStereoVM dereferences fhkNeumannSwitch, which is only assigned here.
      CreateSwitches();

      AddResetFunction("AmbisonicsDecoderReset");
      // Adds the "AmbisonicsDecoderIn" drive, labelled with the standard FX-in legends.
      SelectDrive("AmbisonicsDecoderIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

      // UpdateEnables already ends by calling UpdateStereoVM and UpdateHrtfVM, so the next two
      // calls run them again with the same inputs.
      UpdateEnables();
      UpdateStereoVM();
      UpdateHrtfVM();
    }
    
    /// <summary>
    /// Views the base field messageList as the decoder. The "as" cast yields null when no decoder
    /// is held, and every handler checks for that before touching it.
    /// </summary>
    private AmbisonicsDecoderProcess DecoderProcess
    {
      get => messageList as AmbisonicsDecoderProcess;
      set => messageList = value;
    }

    /// <summary>
    /// The block reports 12 inputs and 12 outputs.
    /// </summary>
    public override int NumInputs => 12;

    public override int NumOutputs => 12;

    /// <summary>
    /// Each LegendsFor overload maps one enum value to its labels and returns null for any value it
    /// has no case for. That null goes straight to the EnumToSwitch constructor.
    /// </summary>
    private static string[] LegendsFor(AmbisonicsComponentOrdering nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsComponentOrdering.AmbisonicChannelNumber:
          return acnLegends;
        case AmbisonicsComponentOrdering.FurseMalham:
          return fumaLegends;
        default:
          return null;
      }
    }

    private static string[] LegendsFor(AmbisonicsNormalisation nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsNormalisation.SemiNormalised3D:
          return sn3dLegends;
        case AmbisonicsNormalisation.Normalised3D:
          return n3dLegends;
        case AmbisonicsNormalisation.FurseMalham:
          return maxNLegends;
        default:
          return null;
      }
    }

    private static string[] LegendsFor(AmbisonicsDecoderOutputTarget nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsDecoderOutputTarget.MultiSpeaker:
          return multiSpeakerLegends;
        case AmbisonicsDecoderOutputTarget.Binaural:
          return binauralLegends;
        default:
          return null;
      }
    }

    private static string[] LegendsFor(AmbisonicsMultiSpeakerDecoderType nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsMultiSpeakerDecoderType.Emigrator:
          return emigratorLegends;
        case AmbisonicsMultiSpeakerDecoderType.Decopro:
          return decoproLegends;
        case AmbisonicsMultiSpeakerDecoderType.Wigware:
          return wigwareLegends;
        default:
          return null;
      }
    }

    private static string[] LegendsFor(AmbisonicsBinauralVirtualSpeakerArray nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular4:
          return horizontal4Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular8:
          return horizontal8Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular12:
          return horizontal12Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular24:
          return horizontal24Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular6:
          return regular3D6Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular8:
          return regular3D8Legends;
        case AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular12:
          return regular3D12Legends;
        default:
          return null;
      }
    }

    private static string[] LegendsFor(AmbisonicsBinauralHrtfData nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsBinauralHrtfData.MitCompact:
          return mitCompactLegends;
        case AmbisonicsBinauralHrtfData.FhkNeumannKu100:
          return fhkNeumannLegends;
        default:
          return null;
      }
    }

    /// <summary>
    /// Unlike the other overloads, this one asks shelfFreqLegends for its labels on each call
    /// instead of returning a stored array.
    /// </summary>
    private static string[] LegendsFor(AmbisonicsRegularArrayShelfFreq nameToken)
    {
      switch (nameToken)
      {
        case AmbisonicsRegularArrayShelfFreq.Centre400Hz:
          return shelfFreqLegends.GetLegends(400);
        case AmbisonicsRegularArrayShelfFreq.Centre500Hz:
          return shelfFreqLegends.GetLegends(500);
        case AmbisonicsRegularArrayShelfFreq.Centre600Hz:
          return shelfFreqLegends.GetLegends(600);
        case AmbisonicsRegularArrayShelfFreq.Centre700Hz:
          return shelfFreqLegends.GetLegends(700);
        default:
          return null;
      }
    }

    /// <summary>
    /// For each enum-valued control this builds one "&lt;Id.Name&gt;.Cycle" switch using that
    /// control's nextCategory, then one switch per value named "&lt;Name&gt;.&lt;value&gt;". Only
    /// the speaker array and HRTF switches are kept, because the validity rules need them later.
    /// </summary>
    private void CreateSwitches()
    {
      var inputOrder = inputOrderFunction.GenericAssignerFunction;
      // Input order and normalisation make a switch for every value that Enum.GetValues returns,
      // including any value LegendsFor has no labels for.
      new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrder.Id, inputOrder.Id.Name + ".Cycle", StreamLoader.nextCategory);
      foreach (AmbisonicsComponentOrdering order in Enum.GetValues(typeof(AmbisonicsComponentOrdering)))
      {
        new EnumToSwitch<AmbisonicsComponentOrdering>(inputOrder.Id, inputOrder.Name + "." + order, LegendsFor(order), order);
      }

      var inputNorm = inputNormFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsNormalisation>(inputNorm.Id, inputNorm.Id.Name + ".Cycle", FunctionCollection.nextCategory);
      foreach (AmbisonicsNormalisation normalisation in Enum.GetValues(typeof(AmbisonicsNormalisation)))
      {
        new EnumToSwitch<AmbisonicsNormalisation>(inputNorm.Id, inputNorm.Name + "." + normalisation, LegendsFor(normalisation), normalisation);
      }

      var outputTarget = outputTargetFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTarget.Id, outputTarget.Id.Name + ".Cycle", AmbisonicsDecoderOutputTargetFunction.nextCategory);
      // Only the targets in AmbisonicsDecoderOutputTargetFunction.categorySet get a switch, not every member of the enum.
      foreach (AmbisonicsDecoderOutputTarget target in AmbisonicsDecoderOutputTargetFunction.categorySet)
      {
        new EnumToSwitch<AmbisonicsDecoderOutputTarget>(outputTarget.Id, outputTarget.Name + "." + target, LegendsFor(target), target);
      }

      var decoderType = multiSpeakerDecTypeFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(decoderType.Id, decoderType.Id.Name + ".Cycle", ComponentTree.nextCategory);
      foreach (AmbisonicsMultiSpeakerDecoderType type in Enum.GetValues(typeof(AmbisonicsMultiSpeakerDecoderType)))
      {
        new EnumToSwitch<AmbisonicsMultiSpeakerDecoderType>(decoderType.Id, decoderType.Name + "." + type, LegendsFor(type), type);
      }

      var speakerArray = virtualSpeakerArrayFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArray.Id, speakerArray.Id.Name + ".Cycle", ActionStack.nextCategory);
      foreach (AmbisonicsBinauralVirtualSpeakerArray array in Enum.GetValues(typeof(AmbisonicsBinauralVirtualSpeakerArray)))
      {
        // The switch is kept in a variable so that 3D arrays can be added to
        // threeDimensionalSwitches.
        var arraySwitch = new EnumToSwitch<AmbisonicsBinauralVirtualSpeakerArray>(speakerArray.Id, speakerArray.Name + "." + array, LegendsFor(array), array);
        if (array.IsThreeDimensional())
        {
          threeDimensionalSwitches.Add(arraySwitch.SwitchAssignerFunction);
        }
      }

      var hrtfData = hrtfDataFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfData.Id, hrtfData.Id.Name + ".Cycle", FormQueue.nextCategory);
      foreach (AmbisonicsBinauralHrtfData data in Enum.GetValues(typeof(AmbisonicsBinauralHrtfData)))
      {
        var dataSwitch = new EnumToSwitch<AmbisonicsBinauralHrtfData>(hrtfData.Id, hrtfData.Name + "." + data, LegendsFor(data), data);
        // Only the FHK Neumann KU 100 switch is kept, because UpdateStereoVM changes its validity.
        if (data == AmbisonicsBinauralHrtfData.FhkNeumannKu100)
        {
          fhkNeumannSwitch = dataSwitch.SwitchAssignerFunction;
        }
      }

      var shelfFreq = shelfFreqFunction.GenericAssignerFunction;
      new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreq.Id, shelfFreq.Id.Name + ".Cycle", MemoryInvoker.nextCategory);
      foreach (AmbisonicsRegularArrayShelfFreq freq in Enum.GetValues(typeof(AmbisonicsRegularArrayShelfFreq)))
      {
        new EnumToSwitch<AmbisonicsRegularArrayShelfFreq>(shelfFreq.Id, shelfFreq.Name + "." + freq, LegendsFor(freq), freq);
      }
    }

    /// <summary>
    /// Takes a decoder from AddCommand.AmbisonicsDecoders while holding the lock on cancelList, so
    /// no handler can be writing to DecoderProcess at the same moment.
    /// </summary>
    protected override void DisposeMenu()
    {
      lock (cancelList)
      {
        DecoderProcess = AddCommand.AmbisonicsDecoders.Allocate();
      }
    }

    /// <summary>
    /// Hands the decoder back and clears the reference. A second call then finds null and does
    /// nothing.
    /// </summary>
    protected override void SaveFunction()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          AddCommand.AmbisonicsDecoders.Free(DecoderProcess);
          DecoderProcess = null;
        }
      }
    }

    /// <summary>
    /// The Binaural target makes the speaker array, HRTF and shelf controls valid. The MultiSpeaker
    /// target makes the decoder-type control valid instead. Any other target value leaves both
    /// groups invalid.
    /// </summary>
    private void UpdateEnables()
    {
      bool enabled = outputTargetFunction.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.Binaural;
      bool disabled = outputTargetFunction.CurrentEnumValue.EnumValue == AmbisonicsDecoderOutputTarget.MultiSpeaker;
      multiSpeakerDecTypeFunction.GenericAssignerFunction.SetValidity(disabled);

      virtualSpeakerArrayFunction.GenericAssignerFunction.SetValidity(enabled);
      hrtfDataFunction.GenericAssignerFunction.SetValidity(enabled);
      shelfFreqFunction.GenericAssignerFunction.SetValidity(enabled);

      // Changing which controls are valid can change the binaural cross-rules, so both are worked
      // out again here.
      UpdateStereoVM();
      UpdateHrtfVM();
    }

    /// <summary>
    /// The FHK Neumann HRTF switch is valid only while no 3D virtual speaker array is selected.
    /// </summary>
    private void UpdateStereoVM() { fhkNeumannSwitch.SetInputValidity(virtualSpeakerArrayFunction.CurrentEnumValue.EnumValue.IsThreeDimensional() ? InputValidity.InputInvalid : InputValidity.InputValid, true); }

    /// <summary>
    /// Only MitCompact HRTF data makes the 3D array switches valid. For example, with
    /// FhkNeumannKu100 selected, every switch in threeDimensionalSwitches becomes InputInvalid.
    /// Together with UpdateStereoVM, this stops a 3D array and FHK Neumann data from being offered
    /// together.
    /// </summary>
    private void UpdateHrtfVM()
    {
      InputValidity inputValidity = hrtfDataFunction.CurrentEnumValue.EnumValue == AmbisonicsBinauralHrtfData.MitCompact ? InputValidity.InputValid : InputValidity.InputInvalid;
      foreach (AssignerFunction item in threeDimensionalSwitches)
      {
        item.SetInputValidity(inputValidity, true);
      }
    }

    #region Function event handlers

    /// <summary>
    /// Copies the input-order control into the decoder. Its trace message calls it
    /// UpdateInputOrder.
    /// </summary>
    public void TestToolbar()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.InputOrder = inputOrderFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputOrder called for \"{0} {1}\". InputOrder={2}", Regularity, Regular, DecoderProcess.InputOrder);
        }
      }
    }

    /// <summary>
    /// UpdateEnables runs first and outside the lock, so the validity of other controls follows the
    /// new target even when no decoder is held.
    /// </summary>
    public void UpdateOutputTarget()
    {
      UpdateEnables();

      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          // The decoder gets the target after the control validity has already changed.
          DecoderProcess.OutputTarget = outputTargetFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputTarget called for \"{0} {1}\". Target={2}", Regularity, Regular, DecoderProcess.OutputTarget);
        }
      }
    }

    public void UpdateMultiSpeakerDecoderType()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.MultiSpeakerDecoderType = multiSpeakerDecTypeFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMultiSpeakerDecoderType called for \"{0} {1}\". Type={2}", Regularity, Regular, DecoderProcess.MultiSpeakerDecoderType);
        }
      }
    }

    public void UpdateBinauralVirtualSpeakerArray()
    {
      // The FHK Neumann switch is re-gated on every array change, whether or not a decoder exists.
      UpdateStereoVM();

      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          // The decoder gets the array only while one is held. The validity change above happens
          // either way.
          DecoderProcess.BinauralVirtualSpeakerArray = virtualSpeakerArrayFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralVirtualSpeakerArray called for \"{0} {1}\". SpkArray={2}", Regularity, Regular, DecoderProcess.BinauralVirtualSpeakerArray);
        }
      }
    }

    /// <summary>
    /// The 3D array switches follow the new HRTF choice even when no decoder is held.
    /// </summary>
    public void UpdateBinauralHrtfData()
    {
      UpdateHrtfVM();

      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.BinauralHrtfData = hrtfDataFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralHrtfData called for \"{0} {1}\". HRTF={2}", Regularity, Regular, DecoderProcess.BinauralHrtfData);
        }
      }
    }

    public void UpdateBinauralShelfFreq()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          // The shelf frequency is written whatever the output target is, even while the shelf
          // control is invalid.
          DecoderProcess.BinauralShelfFreq = shelfFreqFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBinauralShelfFreq called for \"{0} {1}\". Freq={2}", Regularity, Regular, DecoderProcess.BinauralShelfFreq);
        }
      }
    }

    /// <summary>
    /// Roll, pitch and yaw each narrow the real value to float before writing it into the decoder.
    /// </summary>
    public void UpdateRoll()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.Roll = (float) rollFunction.CurrentRealValue.RealValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateRoll called for \"{0} {1}\". Roll={2}", Regularity, Regular, DecoderProcess.Roll);
        }
      }
    }

    public void UpdatePitch()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.Pitch = (float) pitchFunction.CurrentRealValue.RealValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePitch called for \"{0} {1}\". Pitch={2}", Regularity, Regular, DecoderProcess.Pitch);
        }
      }
    }

    public void UpdateYaw()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.Yaw = (float) yawFunction.CurrentRealValue.RealValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateYaw called for \"{0} {1}\". Yaw={2}", Regularity, Regular, DecoderProcess.Yaw);
        }
      }
    }

    /// <summary>
    /// Copies the input-normalisation control into the decoder. Its trace message calls it
    /// UpdateInputNormalisation.
    /// </summary>
    public void SelectIcon()
    {
      lock (cancelList)
      {
        if (DecoderProcess != null)
        {
          DecoderProcess.InputNormalisation = inputNormFunction.CurrentEnumValue.EnumValue;
          traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputNormalisation called for \"{0} {1}\". InputNormalisation={2}", Regularity, Regular, DecoderProcess.InputNormalisation);
        }
      }
    }

    #endregion
  }
}
