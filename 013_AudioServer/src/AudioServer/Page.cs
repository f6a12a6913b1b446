/*
 * Connects a bus compressor's front-panel controls to one pooled BusCompProcess DSP block. The
 * constructor registers each control function plus the discrete switches for attack, release and
 * ratio, then subscribes to sample-rate changes. RemoveSelection takes a block from
 * AddCommand.BusComps and CleanFunction returns it. Each Update routine reads one control's
 * current value, converts it into the block's coefficient units and writes it, skipping the write
 * when no block is held. Allocation, release, every write and the output-slot query all lock
 * previousSyncObjectAndfirstAddress, so a write never lands on a block that is being freed.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace AudioServer
{
  /// <summary>
  /// Acts as the processing-block owner for its control functions (each is constructed with this)
  /// and also serves the AddinResolver and MenuSettings interfaces for side-chain listen and
  /// solo-bus queries.
  /// </summary>
  internal class Page : GroupLoader, AddinResolver, MenuSettings
  {
    #region Trace source
    /// <summary>
    /// Shared by every instance; the Update routines log each GUI value and the DSP value written
    /// at Verbose level, and an unrecognised enum value at Error level.
    /// </summary>
    public static readonly SeverityTraceSource logSet = new SeverityTraceSource("BusCompBlock");
    #endregion

    private readonly EmulatorSettings mixFunction;
    private readonly DiskInfo inputGainFunction;
    private readonly SymbolTree thresholdFunction;
    private readonly AddinLayout makeUpFunction;
    private readonly FormSite attackFunction;
    private readonly SymbolSettings releaseFunction;
    private readonly PartitionTable ratioFunction;
    private readonly DeploymentManager useExternalKeyFunction;
    private readonly QueueConverter scHpfFreqFunction;
    private readonly ActivityTree scListenFunction;
    private readonly PartitionService meterFunction;
    /// <summary>
    /// Null until AddinResolver.CloneEmulator stores a feed; MenuSettings.CleanControl dereferences
    /// it, so that call must come after CloneEmulator.
    /// </summary>
    private SoloBusToFeed soloBusFeed;

    #region Constructors
    private const int FirstInstance = 1;
    /// <param name="captionID">Lookup Id for the name</param>
    /// <param name="firstAddress">Absolute instance of the processing block</param>
    /// <param name="rootLog">Owner of this instance</param>
    public Page( AssignerRegularity captionID, int firstAddress, AutoSection rootLog, LedColourType namesMap = LedColourType.BottomThreeLowLevel) : base( captionID, firstAddress, rootLog, namesMap, true )
    {
      // Each control is assigned to its readonly field inside the EnableBookmark call, so the
      // field is set before registration and the Update routines can read it later.
      EnableBookmark( mixFunction = new EmulatorSettings("BusCompMix", firstAddress, captionID, 0, this));
      EnableBookmark( inputGainFunction = new DiskInfo("BusCompInputGain", firstAddress, captionID, 0, this));
      EnableBookmark( thresholdFunction = new SymbolTree("BusCompThreshold", firstAddress, captionID, 0, this));
      EnableBookmark( makeUpFunction = new AddinLayout("BusCompMakeUp", firstAddress, captionID, 0, this));
      EnableBookmark( attackFunction = new FormSite("BusCompAttack", firstAddress, captionID, 0, this));
      EnableBookmark( releaseFunction = new SymbolSettings("BusCompRelease", firstAddress, captionID, 0, this));
      EnableBookmark( ratioFunction = new PartitionTable("BusCompRatio", firstAddress, captionID, 0, this));
      EnableBookmark( useExternalKeyFunction = new DeploymentManager("BusCompUseExternalKey", captionID, firstAddress, 0, this));
      EnableBookmark( scHpfFreqFunction = new QueueConverter("BusCompScHpfFreq", captionID, firstAddress, 0, this));

      // Side-chain listen is the only function registered with LedColourType.BottomTwoColour; the
      // rest use the default passed to the base constructor.
      EnableBookmark( scListenFunction = new ActivityTree("BusCompScListen", captionID, firstAddress, 0, this), LedColourType.BottomTwoColour);
      // Built without keeping a reference; it ties the latching BusCompScListen function to a
      // momentary switch named BusCompMomentaryScListen.
      new LatchToMomentarySwitch("BusCompScListen", ResolveDrive, DisconnectPackage, 0, "BusCompMomentaryScListen");

      AddAttackSwitches(captionID, firstAddress);
      AddReleaseSwitches(captionID, firstAddress);
      AddRatioSwitches(captionID, firstAddress);

      FormatTextFile("BusCompIn", true, TextFileList.BitmapOptions.firstAddress, StandardLegends.FxInLegends);
      ShowStream( "BusCompReset");

      // The meter is registered through DeployTeltanex rather than EnableBookmark and is loaded
      // again in NavigateSolution.
      DeployTeltanex( meterFunction = new PartitionService("BusCompMeter", captionID, firstAddress, 0, this, childColor) );

      // Attack and release coefficients are divided by the sample rate, so both functions are
      // refreshed when the rate changes.
      SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
    }

    private void OnSampleRateChanged(object sender, EventArgs e)
    {
      attackFunction.RefreshHardware();
      releaseFunction.RefreshHardware();
    }
    #endregion

    /// <summary>
    /// Stored in the base-class field rootUriAndfirstAddress; the as cast yields null when that
    /// field holds null or another type, which the Update routines treat as no block.
    /// </summary>
    private BusCompProcess BusComp
    {
      get { return rootUriAndfirstAddress as BusCompProcess; }
      set { rootUriAndfirstAddress = value; }
    }

    /// <summary>
    /// Adds one switch per attack setting, each with a one-item legend, plus a cycle switch that
    /// has a null legend and the full value list.
    /// </summary>
    private void AddAttackSwitches( AssignerRegularity captionID, int firstAddress )
    {
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackPointOneMs", new[] { "0.1" }, BusCompAttack.PointOneMs );
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackPointThreeMs", new[] { "0.3" }, BusCompAttack.PointThreeMs );
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackOneMs", new[] { "1" }, BusCompAttack.OneMs );
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackThreeMs", new[] { "3" }, BusCompAttack.ThreeMs );
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackTenMs", new[] { "10" }, BusCompAttack.TenMs );
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompAttackThirtyMs", new[] { "30" }, BusCompAttack.ThirtyMs );
      // Enum.GetValues returns the values sorted by their underlying numbers, so the cycle order
      // follows the enum's numeric order.
      new EnumToSwitch<BusCompAttack>("BusCompAttack", captionID, firstAddress, 0, "BusCompCycleAttack", null, Enum.GetValues( typeof( BusCompAttack ) ).Cast<BusCompAttack>().ToList() );
    }
    private void AddReleaseSwitches( AssignerRegularity captionID, int firstAddress )
    {
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompReleasePointOneSec", new[] { "0.1" }, BusCompRelease.PointOneSec );
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompReleasePointThreeSec", new[] { "0.3" }, BusCompRelease.PointThreeSec );
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompReleasePointSixSec", new[] { "0.6" }, BusCompRelease.PointSixSec );
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompReleaseOnePointTwoSec", new[] { "1.2" }, BusCompRelease.OnePointTwoSec );
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompReleaseAuto", new[] { "Auto" }, BusCompRelease.Auto );
      new EnumToSwitch<BusCompRelease>("BusCompRelease", captionID, firstAddress, 0, "BusCompCycleRelease", null, Enum.GetValues( typeof( BusCompRelease ) ).Cast<BusCompRelease>().ToList() );
    }

    /// <summary>
    /// Ratio has three fixed settings; the cycle switch steps through every BusCompRatio value.
    /// </summary>
    private void AddRatioSwitches( AssignerRegularity captionID, int firstAddress )
    {
      new EnumToSwitch<BusCompRatio>("BusCompRatio", captionID, firstAddress, 0, "BusCompRatioTwo", new[] { "2" }, BusCompRatio.Two );
      new EnumToSwitch<BusCompRatio>("BusCompRatio", captionID, firstAddress, 0, "BusCompRatioFour", new[] { "4" }, BusCompRatio.Four);
      new EnumToSwitch<BusCompRatio>("BusCompRatio", captionID, firstAddress, 0, "BusCompRatioTwenty", new[] { "20" }, BusCompRatio.Twenty );
      new EnumToSwitch<BusCompRatio>("BusCompRatio", captionID, firstAddress, 0, "BusCompCycleRatio", null, Enum.GetValues( typeof( BusCompRatio ) ).Cast<BusCompRatio>().ToList() );
    }

    protected override void RemoveSelection()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        // Takes a block from the shared pool under the same lock the Update routines use, so none
        // of them sees a half-assigned block.
        BusComp = AddCommand.BusComps.Allocate();
      }
    }

    protected override void CleanFunction()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        // Frees only a held block, so calling this twice or before allocation does nothing to the
        // pool; BusComp is cleared in either case so later updates skip the write.
        if(BusComp != null)
        {
          AddCommand.BusComps.Free(BusComp);
        }

        BusComp = null;
      }
    }


    public override void NavigateSolution()
    {
      base.NavigateSolution();
      // Runs after the base navigation so the meter is loaded once base state is in place.
      meterFunction.LoadNode();
    }
    /// <summary>
    /// Reports two inputs for this block.
    /// </summary>
    public override int NumInputs
    {
      get { return 2; }
    }

    /// <summary>
    /// Current rate from the settings viewer; attack and release divide by it, so a rate of zero
    /// would yield infinite coefficients.
    /// </summary>
    protected double ConnectMenu()
    {
      return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
    }

    #region Update routines
    public void JoinProcess()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double guiThreshold = thresholdFunction.CurrentRealValue.RealValue;
          // Linear map from the GUI threshold: 10 gives 0, 0 gives 4.6, and each GUI unit lowers
          // the written value by 0.46.
          double dspThreshold = guiThreshold * -0.46 + 4.6;
          BusComp.ThresholdCoeff = dspThreshold;

          logSet.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", ResolveDrive, DisconnectPackage, guiThreshold, dspThreshold);
        }
      }
    }

    public void DeleteImage()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double guiMakeUp = makeUpFunction.CurrentRealValue.RealValue;
          // Converts decibels to a linear amplitude factor: 0 dB gives 1.0, 6 dB gives about 1.995
          // and -20 dB gives 0.1.
          double dspMakeUp = Math.Pow(10, guiMakeUp / 20);
          BusComp.MakeUpCoeff = dspMakeUp;

          logSet.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", ResolveDrive, DisconnectPackage, guiMakeUp, dspMakeUp);
        }
      }
    }

    public void SearchClient()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double sampleRate = ConnectMenu();
          BusCompAttack guiAttack = attackFunction.CurrentEnumValue.EnumValue;
          double dspAttTimeSecs;
          // Each attack setting selects a table value that the code then scales from 44100 Hz to
          // the current rate; the tabled value falls as the attack time grows.
          switch (guiAttack)
          {
            case BusCompAttack.PointOneMs:
              dspAttTimeSecs = 0.07256;
              break;
            case BusCompAttack.PointThreeMs:
              dspAttTimeSecs = 0.03628;
              break;
            case BusCompAttack.OneMs:
              dspAttTimeSecs = 0.01451;
              break;
            case BusCompAttack.ThreeMs:
              dspAttTimeSecs = 0.00508;
              break;
            case BusCompAttack.TenMs:
              dspAttTimeSecs = 0.00145;
              break;
            case BusCompAttack.ThirtyMs:
              dspAttTimeSecs = 0.00044;
              break;
            default:
              // An unrecognised setting still writes zero coefficients to the block after logging
              // the error.
              dspAttTimeSecs = 0;
              logSet.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateAttack(): ERROR: Invalid guiAttack {0}", guiAttack);
              break;
          }
          // Scaling by 44100 and dividing by the current rate leaves the table value unchanged at
          // 44100 Hz; for OneMs at 48000 Hz, 0.01451 × 44100 / 48000 ≈ 0.013331.
          dspAttTimeSecs*=44100;

          double dspAttackCoeff = dspAttTimeSecs / sampleRate;
          // Fast attack is twice the attack coefficient, about 0.026662 in the OneMs, 48000 Hz
          // example.
          double dspFastAttack = dspAttackCoeff * 2.0;
          // Rate-scaled only, independent of the attack setting; DeleteSymbol writes the same
          // expression to SlowAttRel, so either routine leaves the same value.
          double dspSlowAttRel = 0.48000000000000004 / sampleRate;

          BusComp.AttackCoeff = dspAttackCoeff;
          BusComp.FastAttack = dspFastAttack;
          BusComp.SlowAttRel = dspSlowAttRel;
          logSet.TraceEvent(TraceEventType.Verbose, 0,
            "BusCompProcessingBlock.UpdateAttack() called for \"{0} {1}\". GUI value {2}, written DSP values AttackCoeff {3}, FastAttack {4} and SlowAttRel {5}", ResolveDrive, DisconnectPackage,
            guiAttack, dspAttackCoeff, dspFastAttack, dspSlowAttRel);
        }
      }
    }

    public void DeleteSymbol()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double sampleRate = ConnectMenu();
          BusCompRelease guiRelease = releaseFunction.CurrentEnumValue.EnumValue;
          double dspRelTimeSecs;
          bool dspAutoRelease = false;
          // Auto reuses the OnePointTwoSec coefficient and also sets the auto-release flag, which
          // is written as 1.0 or 0.0.
          switch (guiRelease)
          {
            case BusCompRelease.PointOneSec:
              dspRelTimeSecs = 0.0002;
              break;
            case BusCompRelease.PointThreeSec:
              dspRelTimeSecs = 0.00015;
              break;
            case BusCompRelease.PointSixSec:
              dspRelTimeSecs = 0.00009;
              break;
            case BusCompRelease.OnePointTwoSec:
              dspRelTimeSecs = 0.00005;
              break;
            case BusCompRelease.Auto:
              dspRelTimeSecs = 0.00005;
              dspAutoRelease = true;
              break;
            default:
              // An unrecognised setting writes a zero release coefficient and clears auto-release.
              dspRelTimeSecs = 0;
              logSet.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateRelease(): ERROR: Invalid guiRelease {0}", guiRelease);
              break;
          }
          double dspAutoRelCoeff = dspAutoRelease ? 1.0 : 0.0;
          dspRelTimeSecs*=44100;
          // Same 44100-to-current-rate scaling as attack; for PointOneSec at 48000 Hz, 0.0002 ×
          // 44100 / 48000 = 0.00018375.
          double dspReleaseCoeff = dspRelTimeSecs / sampleRate;
          // Fixed numerator, so at 48000 Hz FastRelease is 0.0005 whatever the release setting.
          double dspFastRelease = 24.0 / sampleRate;
          double dspSlowAttRel = 0.48000000000000004 / sampleRate;

          BusComp.AutoRelease = dspAutoRelCoeff;
          BusComp.ReleaseCoeff = dspReleaseCoeff;
          BusComp.FastRelease = dspFastRelease;
          BusComp.SlowAttRel = dspSlowAttRel;
          logSet.TraceEvent(TraceEventType.Verbose, 0,
            "BusCompProcessingBlock.UpdateRelease() called for \"{0} {1}\". GUI value {2}, written DSP values AutoRelease {3}, ReleaseCoeff {4}, FastRelease {5} and SlowAttRel {6}", ResolveDrive, DisconnectPackage,
            guiRelease, dspAutoRelCoeff, dspReleaseCoeff, dspFastRelease, dspSlowAttRel);
        }
      }
    }

    public void ReduceSolution()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          BusCompRatio guiRatio = ratioFunction.CurrentEnumValue.EnumValue;
          double dspRatioOffsetCoeff;
          double dspRatioGainCoeff;
          // Each ratio writes a fixed offset and gain pair; neither depends on the sample rate, so
          // this routine needs no refresh on rate change.
          switch (guiRatio)
          {
            case BusCompRatio.Two:
              dspRatioOffsetCoeff = 0;
              dspRatioGainCoeff = 0.05956621435290105;
              break;
            case BusCompRatio.Four:
              dspRatioOffsetCoeff = 3.35e+06;
              dspRatioGainCoeff = 0.33496543915782767;
              break;
            case BusCompRatio.Twenty:
              dspRatioOffsetCoeff = 5.31e+06;
              dspRatioGainCoeff = 0.8709635899560806;
              break;
            default:
              // Both coefficients are written as zero for an unrecognised ratio.
              dspRatioOffsetCoeff = 0;
              dspRatioGainCoeff = 0;
              logSet.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateRatio(): ERROR: Invalid guiRatio {0}", guiRatio);
              break;
          }
          BusComp.RatioOffsetCoeff = dspRatioOffsetCoeff;
          BusComp.RatioGainCoeff = dspRatioGainCoeff;
          logSet.TraceEvent(TraceEventType.Verbose, 0,
            "BusCompProcessingBlock.UpdateRatio() called for \"{0} {1}\". GUI value {2}, written DSP values RatioOffsetCoeff {3} and RatioGainCoeff {4}", ResolveDrive, DisconnectPackage,
            guiRatio, dspRatioOffsetCoeff, dspRatioGainCoeff);
        }
      }
    }

    public void DisposeActivity()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double guiInputGain = inputGainFunction.CurrentRealValue.RealValue;
          // The GUI gain is converted by PathManager.ReplaceDomain before being written; this is
          // the only Update routine that delegates its conversion.
          double dspInputGain = PathManager.ReplaceDomain(guiInputGain);
          BusComp.InputGain = dspInputGain;
          logSet.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateInputGain() called for \"{0} {1}\". GUI value {2}, written DSP value InputGain={3}", ResolveDrive, DisconnectPackage, guiInputGain, dspInputGain);
        }
      }
    }

    public void LoadDeployment()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          double guiMix = mixFunction.CurrentRealValue.RealValue;
          // GUI percentage to a 0–1 fraction: 50 becomes 0.5 and 100 becomes 1.0.
          double dspMix = guiMix / 100;
          BusComp.Mix = dspMix;
          logSet.TraceEvent(TraceEventType.Verbose, 0, "BusCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}", ResolveDrive, DisconnectPackage, guiMix, dspMix);
        }
      }
    }
    public void BatchBuildBitmap()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          bool guiValue = useExternalKeyFunction.CurrentBoolValue.BoolValue;
          // Written unchanged; no conversion is applied to the external-key flag.
          BusComp.UseExternalKey = guiValue;
          logSet.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", guiValue, ResolveDrive, DisconnectPackage);
        }
      }
    }

    public void ProcessSymbol()
    {
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          // The frequency is written in hertz without conversion.
          BusComp.ScHpfFreqHz = scHpfFreqFunction.CurrentRealValue.RealValue;

          // Logs the value read back from the block after the write, not the GUI value.
          logSet.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateScHpfFreq() called for \"{0} {1}\". Written DSP value ScHpfFreqHz={2}", ResolveDrive, DisconnectPackage, BusComp.ScHpfFreqHz));
        }
      }
    }
    #endregion

    #region AddinResolver Members

    void AddinResolver.CloneEmulator( SoloBusToFeed captionID )
    {
      // Stores the feed before CheckNetwork runs, so the listen function's check can reach it
      // through CleanControl.
      soloBusFeed = captionID;
      if (scListenFunction != null)
      {
        scListenFunction.CheckNetwork();
      }
    }

    #endregion

    #region MenuSettings Members

    bool MenuSettings.CleanControl( AssignerRegularity captionID, int firstAddress )
    {
      return soloBusFeed.FeedsSoloBus( captionID, firstAddress );
    }

    int? MenuSettings.ToggleXmlFile()
    {
      int? result = null;
      lock (previousSyncObjectAndfirstAddress)
      {
        if (BusComp != null)
        {
          // Output slot 1 of the held block; the result stays null when no block is allocated, and
          // the lock keeps the block from being freed mid-query.
          result = BusComp.GetOutputSlot(1);
        }
      }

      return result;
    }
    

    /// <summary>
    /// Asks the side-chain listen function to recheck its network state; the null test covers a
    /// call before that function exists.
    /// </summary>
    void MenuSettings.ChangeGroup()
    {
      if (scListenFunction != null)
      {
        scListenFunction.CheckNetwork();
      }
    }

    /// <summary>
    /// No assistant helper is provided; callers get null.
    /// </summary>
    AssistantHelper MenuSettings.UpdateMenu()
    {
      return null;
    }

    /// <summary>
    /// No server options are exposed; the getter always returns null.
    /// </summary>
    ServerOptions MenuSettings.DeleteMenu
    {
      get { return null; }
    }

    #endregion
  }
}
