/*
 * Models a tape echo processing block that keeps a TapeEchoProcess DSP object in step with its
 * functions. The constructor creates a time function and seven real-valued functions, adds an "in"
 * toggle and a reset function, and subscribes to sample-rate changes. Each function's
 * UpdateHardware calls a matching method on OutlineDesigner. That method takes the previousSession
 * lock, reads the function's current value, converts it to the DSP's scale and writes it, skipping
 * the write while no DSP object is allocated. AssemblyLoader and RegistrySite are two of these
 * functions, for bass and repeats. Their value spans, -12 to 12 and -72 to 3, feed the conversions
 * in ConnectDevice and SelectOptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.Utils;

using PRIRORA.NetworkTypes;

using PRIRORA.AssignerLib;

using PRIRORA.Severity;

using PRIRORA.AssignerLib.FunctionViewer;

using PRIRORA.GenericFunctionLib;


using PRIRORA.AudioEngineLib;

using PRIRORA.AudioServer.Common;

using PRIRORA.AudioServer.AudioUtilsLib;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;


using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AssignerLib.Caption;
using PRIRORA.AssignerLib.Caption.CaptionToLink;
using PRIRORA.AssignerLib.Caption.CaptionToKnob;

using PRIRORA.AssignerLib.ControlsViewer.StandardFunctionControls.HiQnet;
using PRIRORA.AssignerLib.Context.Serialization;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.DisplayUtils;
namespace AudioServer
{
  /// <summary>
  /// Owns the TapeEchoProcess allocated by UncheckXmlFile and released by ChangeConnection; all DSP
  /// writes happen under previousSession.
  /// </summary>
  internal class OutlineDesigner : ControlInfo, RegistryInfo, FunctionHelper
  {

    public OutlineDesigner(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData)
      : base(queryHeader, currentKeywords, firstUserData, LedColourType.GrassGreen, false, false)
    {
      // The time function is built with this block as two of its arguments and with the names of
      // its tempo link, DSP delay and note value settings. RebuildToolbar reads its BuildBookmark
      // value.
      wrapperInitialized = new PackageAttribute(queryHeader, currentKeywords, 0, this, this, "TapeEchoTime", 500, 1.0, 2500.0, "TapeEchoTempoLink", false, "TapeEchoDspDelayTime", "TapeEchoNoteValue", NoteValueUtilities.DefaultNoteValue);
      base.StoreFunction(timerLengthAndcurrentKeywords = new RegistrySite("TapeEchoRepeats", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(categoryEnabled = new AssemblyLoader("TapeEchoBass", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(previousCancel = new StreamService("TapeEchoTreble", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(wrapperTokenAndcurrentKeywords = new ConditionDictionary("TapeEchoMix", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(fontHandleAndcurrentKeywords = new ToolbarManager("TapeEchoWowAndFlutter", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(namesDisposed = new TemplateInvoker("TapeEchoDrive", queryHeader, currentKeywords, 0, this));
      base.StoreFunction(addressDisposed = new BookmarkConverter("TapeEchoOutputGain", queryHeader, currentKeywords, 0, this));
      OrderDialog("TapeEchoIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
      base.AddResetFunction("TapeEchoReset");
      // A sample-rate change recomputes the delay, because the written delay is scaled by the
      // rate.
      SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += ReduceDatabase;
    }

    #region members
    /// <summary>
    /// Static trace source shared with the function classes below, which log through
    /// OutlineDesigner.rootFont.
    /// </summary>
    public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("TapeEcho");

    /// <summary>
    /// Yields only the time function.
    /// </summary>
    IEnumerable<ToolbarInfo> FunctionHelper.RebuildTemplate
    {
      get
      {
        yield return wrapperInitialized;
      }
    }

    /// <summary>
    /// The current DSP Engine implementation for this block type.
    /// </summary>
    public TapeEchoProcess DisposeServer
    {
      get
      {
        // The as cast yields null when nothing or another process type is held, which is why every
        // update method checks for null.
        return wrapperEnabled as TapeEchoProcess;
      }
      set
      {
        wrapperEnabled = value;
      }
    }
    private void ExtractDisk()
    {

    }
    protected override void UncheckXmlFile()
    {
      lock (previousSession)
      {
        DisposeServer = DspEngine.AddCommand.TapeEchos.Allocate();
      }
    }

    protected override void ChangeConnection()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          DspEngine.AddCommand.TapeEchos.Free(DisposeServer);
        }
        // Cleared even when nothing was allocated, so later updates skip the DSP write.
        DisposeServer = null;
      }
    }

    // Recalculate the delay when the sample rate changes
    private void ReduceDatabase(object queryHeader, EventArgs currentKeywords)
    {
      RebuildToolbar();
    }

    protected double BuildBuilder()
    {
      return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
    }

    void RegistryInfo.SplitDirectory(int queryHeader)
    {
      // Ignores its argument and recomputes the delay.
      RebuildToolbar();
    }

    public void RebuildToolbar()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = BuildBuilder();
          double x = wrapperInitialized.BuildBookmark;
          // The time value is scaled by 0.001 and by the sample rate; for example, 500 at 48000
          // gives 0.001 × 500 × 48000 = 24000.
          float j = (float)(0.001 * x * v);
          DisposeServer.Delay = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateTime() called for \"{0} {1}\". GUI value {2}, written DSP value Delay={3}", Regularity, Regular, x, j);
        }
      }
    }

    public void SelectOptions()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = timerLengthAndcurrentKeywords.CurrentRealValue.RealValue;
          // Repeats is held in dB (RegistrySite spans -72 to 3 with default -3) and is written as
          // a linear gain.
          float j = (float)ProcessingBlockUtils.DBToGain(v);
          DisposeServer.Repeats = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateRepeats() called for \"{0} {1}\". GUI value {2}, written DSP value Repeats={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void ConnectDevice()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = categoryEnabled.CurrentRealValue.RealValue;
          // Maps the -12 to 12 span onto 0 to 1: -12 gives 0, 0 gives 0.5 and 12 gives 1.
          float j = (float)((v + 12.0) / 24.0);
          DisposeServer.Bass = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateBass() called for \"{0} {1}\". GUI value {2}, written DSP value Bass={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void CloseAction()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = previousCancel.CurrentRealValue.RealValue;
          // Uses the same (v + 12) / 24 mapping as bass, so 0 is written as 0.5.
          float j = (float)((v + 12.0) / 24.0);
          DisposeServer.Treble = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateTreble() called for \"{0} {1}\". GUI value {2}, written DSP value Treble={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void ExitStub()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = wrapperTokenAndcurrentKeywords.CurrentRealValue.RealValue;
          // Divides by 100, so a value of 50 is written as 0.5.
          float j = (float)(v / 100.0);
          DisposeServer.Mix = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void EditDeployment()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = fontHandleAndcurrentKeywords.CurrentRealValue.RealValue;
          // Divides by 100, so a value of 25 is written as 0.25.
          float j = (float)(v / 100.0);
          DisposeServer.WowAndFlutter = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateWowAndFlutter() called for \"{0} {1}\". GUI value {2}, written DSP value WowAndFlutter={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void InsertMethod()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = namesDisposed.CurrentRealValue.RealValue;
          // Divides by 100, so a value of 100 is written as 1.0.
          float j = (float)(v / 100.0);
          DisposeServer.Drive = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateDrive() called for \"{0} {1}\". GUI value {2}, written DSP value Drive={3}", Regularity, Regular, v, j);
        }
      }
    }

    public void CloseDockingPane()
    {
      lock (previousSession)
      {
        if (DisposeServer != null)
        {
          double v = addressDisposed.CurrentRealValue.RealValue;
          // Output gain is converted from dB to a linear gain with DBToGain before the write.
          float j = (float)ProcessingBlockUtils.DBToGain(v);
          DisposeServer.OutputGain = j;
          rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, written DSP value OutputGain={3}", Regularity, Regular, v, j);
        }
      }
    }
    #endregion
    /// <summary>
    /// Unlike the other functions, this one is not passed to StoreFunction; it is exposed through
    /// RebuildTemplate.
    /// </summary>
    private readonly PackageAttribute wrapperInitialized;

    private readonly RegistrySite timerLengthAndcurrentKeywords;

    private readonly AssemblyLoader categoryEnabled;

    private readonly StreamService previousCancel;

    private readonly ConditionDictionary wrapperTokenAndcurrentKeywords;

    private readonly ToolbarManager fontHandleAndcurrentKeywords;

    private readonly TemplateInvoker namesDisposed;

    private readonly BookmarkConverter addressDisposed;
  }
  /// <summary>
  /// Bass function passing a shared 0.0 default and the span -12.0 to 12.0 to its base;
  /// ConnectDevice maps that span onto 0 to 1 for the DSP.
  /// </summary>
  internal class AssemblyLoader : RealGenericFunction
  {
    public AssemblyLoader(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, OutlineDesigner nodeLength)
      : base(currentCancel, -12.0, 12.0)
    {
      captionDisposed = nodeLength;
      // Registers a log fader knob on a dB scale labelled "Bass", snapshot storage tied to the
      // owner's AutoSection, and master/slave grouping.
      SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.LogFaderKnob, childSession, this, false, ScaleType.dB), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    private void QuoteStream()
    {

    }

    protected override void UpdateHardware()
    {
      OutlineDesigner.rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoBassFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
      // Forwards to the owner, which reads this function's CurrentRealValue itself and writes
      // Bass.
      captionDisposed.ConnectDevice();
    }

    private readonly OutlineDesigner captionDisposed;

    /// <summary>
    /// Static default value shared by every bass function; it is static so it can be passed to the
    /// base constructor.
    /// </summary>
    static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0.0);

    static readonly string[] childSession = new string[1] { "Bass" };
  }
  internal class RegistrySite : RealGenericFunction
  {
    /// <summary>
    /// Repeats function with a -3.0 default and the span -72.0 to 3.0; the knob also receives an
    /// extra -6.0 argument.
    /// </summary>
    public RegistrySite(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, OutlineDesigner nodeLength)
      : base(currentCancel, -72.0, 3.0)
    {
      captionDisposed = nodeLength;
      SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.LogFaderKnob, childSession, this, false, ScaleType.dB, -6.0), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
    }

    private void QuoteStream()
    {

    }

    protected override void UpdateHardware()
    {
      OutlineDesigner.rootFont.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoRepeatsFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
      // Forwards to the owner's SelectOptions, which converts this value from dB and writes
      // Repeats.
      captionDisposed.SelectOptions();
    }

    private readonly OutlineDesigner captionDisposed;

    static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(-3.0);

    /// <summary>
    /// Two legends, a short "Reps" and a full "Repeats", are supplied for the knob.
    /// </summary>
    static readonly string[] childSession = new string[2] { "Reps", "Repeats" };
  }
}
