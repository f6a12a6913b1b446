/*
 * Holds one pooled bass-amp DSP process object and pushes seven GUI parameter values into it, each
 * scaled to the form the DSP expects. The constructor creates seven function objects and registers
 * them, each with this instance as owner. RemoveSelection takes a process object from the
 * AddCommand.BassAmps pool and CleanFunction returns it. Every method that writes a value locks
 * previousSyncObjectAndfirstAddress and does nothing while no process object is held, so writes
 * made before allocation or after cleanup are dropped. Sample-rate changes in the system settings
 * are pushed to the held process through AllocateFile.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Platform;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Settings;


namespace AudioServer
{
 using System;
 using PRIRORA.Utils;
 using PRIRORA.Options;
 using PRIRORA.RoutingEngine;
 using PRIRORA.DisplayUtils;
 using PRIRORA.SolraLor.GenericControl;
 using PRIRORA.SolraLor;
 using PRIRORA.GUIUtils;
 using PRIRORA.GUIUtils.ModalDialog;
 using PRIRORA.DspIO.Tempest;
 using PRIRORA.AudioEngineLib;
 using PRIRORA.IpMidi;
 using PRIRORA.PatchRouting;

 class DeviceTree : TreeNodeSerializer
 {
  /// <summary>
  /// One trace source shared by every instance; each write to the DSP logs at Verbose level through
  /// it.
  /// </summary>
  public static readonly SeverityTraceSource logSet
   // Provide name for severity monitoring source.
   = new SeverityTraceSource("BassAmp");

  /// <summary>
  /// Reads the base-held object through an 'as' cast, so a stored object of any other type reads
  /// back as null and every update method then skips.
  /// </summary>
  public BassAmpProcess GenerateView
  {
   get { return rootUriAndfirstAddress as BassAmpProcess; }
   set { rootUriAndfirstAddress = value; }
  }

  /// <summary>
  /// Builds the seven parameter functions and registers each one with EnableBookmark, then
  /// subscribes to the global sample-rate setting.
  /// </summary>
  public DeviceTree(AssignerRegularity regularity, int index, AutoSection section, LedColourType ledColour = LedColourType.blue)
      : base(regularity, index, section, ledColour, false, false)
  {
   // Each function's current real value is read later by its matching update method, for example
   // this drive value by ChangeIcon.
   EnableBookmark(driveFunction = new PathAttribute("BassAmpDrive", regularity, index, 0, this));
   EnableBookmark(presenceFunction = new MenuTable("BassAmpPresence", regularity, index, 0, this));
   EnableBookmark(blendFunction = new SymbolStream("BassAmpBlend", regularity, index, 0, this));
   EnableBookmark(bassFunction = new PluginToken("BassAmpBass", regularity, index, 0, this));
   EnableBookmark(midFunction = new RegistryProvider("BassAmpMid", regularity, index, 0, this));
   EnableBookmark(trebleFunction = new AssistantLoader("BassAmpTreble", regularity, index, 0, this));
   EnableBookmark(postGainFunction = new WindowTable("BassAmpPostGain", regularity, index, 0, this));

   FormatTextFile("BassAmpIn", true, TextFileList.BitmapOptions.firstAddress, StandardLegends.FxInLegends);

   // Reset settings
   ShowStream("BassAmpReset");

   // Watch for activity in sample rate to keep hardware in sync.
   ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
  }

  /// <summary>
  /// Under the lock, the newly allocated pool object replaces whatever reference is currently held.
  /// </summary>
  protected override void RemoveSelection()
  {
   // Reset the processing block back to default values.
   lock (previousSyncObjectAndfirstAddress)
    GenerateView = AddCommand.BassAmps.Allocate();
  }

  protected override void CleanFunction()
  {
   // Takes the same lock as the update methods, so a write can't run on an object while it is
   // being returned to the pool.
   lock (previousSyncObjectAndfirstAddress)
   {
    // Release back to the heap.
    if (GenerateView != null)
    {
     AddCommand.BassAmps.Free(GenerateView);
    }

    // Clearing the reference makes later updates skip and stops a second call from freeing the
    // same object again.
    GenerateView = null;
   }
  }

  protected double ConnectMenu()
  {
   // Must never pass a 0 sample rate, updates won't be processed by DSP.
   return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
  }

  /// <summary>
  /// Fires once for each change of the global sample rate and applies the new rate straight away.
  /// </summary>
  void OnSampleRateChanged(object sender, EventArgs e)
  {
   AllocateFile();
  }

  public void AllocateFile()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null && GenerateView != null)
    {
     // The DSP object is written through the ISampleRateAwareProcess interface rather than its own
     // type.
     double newSamplerate = ConnectMenu();
     ((ISampleRateAwareProcess)GenerateView).SampleRate = newSamplerate;

     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
         ResolveDrive,
         DisconnectPackage,
         newSamplerate);
    }
   }
  }

  public void ChangeIcon()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = driveFunction.CurrentRealValue.RealValue;
     // GUI percent becomes a 0 to 1 fraction: 50 is written as 0.5.
     float dspVal = (float)(guiVal / 100.0);
     GenerateView.Drive = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateDrive() called for \"{0} {1}\". GUI val {2}, written DSP value Drive={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void ConnectDeployment()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = presenceFunction.CurrentRealValue.RealValue;
     // Same percent-to-fraction scaling as drive: 100 is written as 1.0.
     float dspVal = (float)(guiVal / 100.0);
     GenerateView.Presence = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdatePresence() called for \"{0} {1}\". GUI val {2}, written DSP value Presence={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void ToggleDatabase()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = blendFunction.CurrentRealValue.RealValue;
     float dspVal = 0.0f;

     // Three straight segments meeting at 25 and 75, so the curve is continuous: 0 to 25 maps to 0
     // to 0.18, 25 to 75 maps to 0.18 to 0.95, and 75 to 100 maps to 0.95 to 1.0. For example, 50
     // gives 0.18 + 0.77 × 0.5 = 0.565. Values outside 0 to 100, and NaN, leave dspVal at 0.
     if (guiVal >= 0 && guiVal <= 100)
     {
      if (guiVal < 25)
      {
       dspVal = (float)(0.18 * guiVal / 25);
      }
      else if (guiVal < 75)
      {
       dspVal = (float)(0.18 + 0.77 * ((guiVal - 25) / 50));
      }
      else
      {
       dspVal = (float)(0.95 + 0.05 * ((guiVal - 75) / 25));
      }
     }

     GenerateView.Blend = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateBlend() called for \"{0} {1}\". GUI val {2}, written DSP value Blend={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void FreeBitmap()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = bassFunction.CurrentRealValue.RealValue;
     // Divides by 12, so a GUI value of 6 is written as 0.5 and -12 as -1.0; mid and treble use
     // the same scaling.
     float dspVal = (float)(guiVal / 12.0);
     GenerateView.Bass = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateBass() called for \"{0} {1}\". GUI val {2}, written DSP value Bass={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void PublishPath()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = midFunction.CurrentRealValue.RealValue;
     float dspVal = (float)(guiVal / 12.0);
     GenerateView.Mid = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateMid() called for \"{0} {1}\". GUI val {2}, written DSP value Mid={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void AllocateDrive()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = trebleFunction.CurrentRealValue.RealValue;
     float dspVal = (float)(guiVal / 12.0);
     GenerateView.Treble = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdateTreble() called for \"{0} {1}\". GUI val {2}, written DSP value Treble={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  public void UnregisterCommand()
  {
   lock (previousSyncObjectAndfirstAddress)
   {
    if (GenerateView != null)
    {
     double guiVal = postGainFunction.CurrentRealValue.RealValue;
     // The GUI value is converted by PathManager.ReplaceDomain and then narrowed to float.
     float dspVal = (float) PathManager.ReplaceDomain(guiVal);
     GenerateView.PostGain = dspVal;


     logSet.TraceEvent(TraceEventType.Verbose, 0, "BassAmpProcessingBlock.UpdatePostGain() called for \"{0} {1}\". GUI val {2}, written DSP value PostGain={3}",
         ResolveDrive,
         DisconnectPackage,
         guiVal,
         dspVal);
    }
   }
  }

  /// <summary>
  /// Assigned only in the constructor; these are the value sources for the update methods.
  /// </summary>
  readonly PathAttribute driveFunction;
  readonly MenuTable presenceFunction;
  readonly SymbolStream blendFunction;
  readonly PluginToken bassFunction;
  readonly RegistryProvider midFunction;
  readonly AssistantLoader trebleFunction;
  readonly WindowTable postGainFunction;
 }
}
