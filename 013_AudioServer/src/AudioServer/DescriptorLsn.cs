using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Specialisations;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace AudioServer
{
  /// <summary>
  /// Mute function for VCA faders that supports mute safe.
  /// </summary>
  class StreamTable : BoolGenericFunction
  {
    /// <summary>
    /// Owning fader; its LoadTreeNode runs on every hardware update of this mute, so the DSP gain
    /// and muted flag follow the mute value.
    /// </summary>
    private readonly DirectoryInvoker fader;
    /// <summary>
    /// Safe function that drives safe mode; when null, HidePath always computes safe off and
    /// ClearQueue and ResolveDatabase do nothing.
    /// </summary>
    private readonly FormManager safeFunction;
    /// <summary>
    /// Last safe state HidePath acted on; comparing against it makes a repeated safe event with no
    /// change a no-op.
    /// </summary>
    private bool inSafeMode;

    public StreamTable(string name,
                AssignerRegularity regularity, int regular, int index, BoolValueEventArgs defaultValue,
                DirectoryInvoker owner, FormManager safe)
                : base(defaultValue, false)
    {
      fader = owner;
      safeFunction = safe;
      // Starts false, so the HidePath call below acts only if the safe function is already on.
      InSafeMode = false;
      
      // The RegistryOptions switch is built here while InSafeMode is still false, so it starts
      // with the normal LED set. HidePath casts these components back to RegistryOptions,
      // SnapshotStorageGenericStorage and MasterSlaveGenericGrouping, so a replacement that isn't
      // one of those makes it log an error and skip the reconfiguration.
      SetFunctions(new RegistryOptions(name, regularity, regular, index,
                                       StandardLegends.MuteLegends, this),
                   new SnapshotStorageGenericStorage(this, AutoSection.Mute),
                   new BoolRelativeMasterSlaveGenericGrouping(this));

      if (safe != null)
      {
        // Subscribing before the first sync means every later safe change also reaches HidePath.
        safe.firstIdAndreasonCount += OnSafeChanged;
        HidePath();
      }
    }

    /// <summary>
    /// Contains true when we're in safe mode.
    /// </summary>
    public bool InSafeMode
    {
      get { return inSafeMode; }
      private set { inSafeMode = value; }
    }

    /// <summary>
    /// Update the hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
      DirectoryInvoker.nameToken.TraceEvent(TraceEventType.Verbose,
                                 0,
                                 "FaderMuteFunction: Update Hardware called with value {0}", CurrentBoolValue);
      // LoadTreeNode pushes the new gain (zero when muted) to the DSP and updates the fader's
      // muted flag.
      fader.LoadTreeNode();
    }

    private void OnSafeChanged(object sender, System.EventArgs e)
    {
      HidePath();
    }

    /// <summary>
    /// Reconfigures for safe enabled/disabled
    /// </summary>
    public void HidePath()
    {
      // A missing safe function counts as safe off.
      bool safeOn = safeFunction != null && safeFunction.CurrentBoolValue.BoolValue;
      
      // Only a change of state reconfigures; two safe-on events in a row leave the second with
      // nothing to do.
      if (safeOn != InSafeMode)
      {
        InSafeMode = safeOn;

        MasterSlaveGenericGrouping grouping = GenericGrouping as MasterSlaveGenericGrouping;
        SnapshotStorageGenericStorage storage = GenericStorage as SnapshotStorageGenericStorage;
        RegistryOptions switchFunction = GenericAssignerFunction as RegistryOptions;

        if (grouping == null ||
            storage == null ||
            switchFunction == null)
        {
          DirectoryInvoker.nameToken.TraceEvent(TraceEventType.Error,
                                     0,
                                     "FaderMuteFunction unable to cast GenericGrouping, GenericStorage and/or GenericAssignerFunction for \"{0}\" {1} {2} {3}.",
                                     GenericAssignerFunction.Id, GenericGrouping.GetType(),
                                     GenericStorage.GetType(), GenericAssignerFunction.GetType());
          return;
        }

        // While safe is on, the function inhibits responding to linked changes; leaving safe
        // restores no inhibits.
        LinkingBehaviour = safeOn
                             ? LinkingInhibits.InhibitRespond
                             : LinkingInhibits.NoInhibits;

        if (safeOn)
        {
          // The mute state is captured before storage is suspended.
          bool wasMuted = CurrentBoolValue.BoolValue;
          storage.SetSuspendStorage(true);
          if (wasMuted)
          {
            // Re-asserting True only when already muted means entering safe never changes the mute
            // state: a muted fader stays muted and an unmuted one stays unmuted.
            SetValue(BoolValueEventArgs.True);
          }
          grouping.SetSuspendAsSlave(true);
        }
        else
        {
          // Leaving safe undoes the two suspensions in the reverse of their entry order, then
          // hands the switch to the layout mute lock function, if one exists.
          grouping.SetSuspendAsSlave(false);
          storage.SetSuspendStorage(false);
          
          TempestCentreSection.EarlyAccess.DisposeGroup?.CheckDialog(switchFunction);
        }

        // Runs on every change, entering or leaving safe, so the switch LEDs always match the new
        // state.
        switchFunction.UncheckDialog(safeOn);
      }
    }

    /// <summary>
    /// Ensure mute safe is switched on.
    /// </summary>
    public void ClearQueue()
    {
      // No-op when there is no safe function or it is already on, so repeated calls don't set the
      // value again.
      if ((safeFunction != null) &&
          (!safeFunction.CurrentBoolValue.BoolValue))
      {
        safeFunction.SetValue(BoolValueEventArgs.True);
      }
    }

    /// <summary>
    /// Switch mute safe off.
    /// </summary>
    /// <param name="forceSafeOn">Use true to fake a forced switch input instead of setting the value.</param>
    /// <param name="surfaceId">Surface the forced input comes from, if any.</param>
    public void ResolveDatabase(bool forceSafeOn = false, short? surfaceId = null)
    {
      // Only acts while safe is currently on.
      if ((safeFunction != null) &&
          (safeFunction.CurrentBoolValue.BoolValue))
      {
        if (forceSafeOn)
        {
          // With a surface id the fake Off input carries that surface; without one the shared Off
          // value is used.
          SwitchValueEventArgs forcedInput =
                (surfaceId != null ? new SwitchValueEventArgs(SwitchEventType.Off, (short)surfaceId) : SwitchValueEventArgs.Off); 
          // Feeding Off through the safe function's assigner sends it through normal input
          // handling instead of a direct SetValue.
          safeFunction.GenericAssignerFunction.FakeAssignerInput(forcedInput);
        }
        else
        {
          safeFunction.SetValue(BoolValueEventArgs.False);
        }
      }
    }
  }

  /// <summary>
  /// Mute lock function for VCA faders.
  /// </summary>
  class ViewAttribute : BoolGenericFunction
  {
    /// <summary>
    /// The mute whose lock follows this function's value.
    /// </summary>
    private readonly LockableMuteFunction muteFunction;
    
    public ViewAttribute(string name,
                AssignerRegularity regularity, int regular, int index, BoolValueEventArgs defaultValue,
                LockableMuteFunction mute)
                : base(defaultValue, false)
    {
      muteFunction = mute;

      SwitchGenericAssignerFunction assignerFunction =
              new SwitchGenericAssignerFunction(name, regularity, regular, index,
                                                StandardLegends.MuteLegends, this);
      SnapshotStorageGenericStorage storage =
          new SnapshotStorageGenericStorage(this, AutoSection.Mute);

      GenericGrouping grouping;
      
      // Non-slave regularities get no grouping; slave regularities link to their master.
      if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
      {
        grouping = new NoGroupingMasterSlaveGenericGrouping(this);
      }
      else
      {
        grouping =
          new LinkToMasterSlaveGenericGrouping(this);
      }

      SetFunctions(assignerFunction, storage, grouping);

      // Applies the default lock value to the mute at construction; later values arrive through
      // UpdateHardware.
      UpdateMuteLock();
    }

    /// <summary>
    /// Update the hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
      UpdateMuteLock();
    }

    private void UpdateMuteLock()
    {
      muteFunction.SetLocked(CurrentBoolValue.BoolValue);
    }
  }
  
  /// <summary>
  /// Mute switch function that engages mute safe when mute is pressed.
  /// </summary>
  class RegistryOptions : SwitchGenericAssignerFunction, PartitionTree
  {
    /// <summary>
    /// The safe-capable mute this switch drives; read for InSafeMode and used to turn safe on or
    /// off.
    /// </summary>
    private readonly StreamTable muteFunction;

    public RegistryOptions(string name,
                AssignerRegularity regularity, int regular, int index,
                string[] legends,
                StreamTable mute)

      : base(name,
             regularity, regular, index,
             legends,
             mute)
    {
      muteFunction = mute;
      // Called while StreamTable is still constructing, so InSafeMode is false here and the normal
      // LEDs are set.
      UncheckDialog(muteFunction.InSafeMode);
    }

    /// <summary>
    /// Normal and safe LED sets, each passed to SetLedStates in the order 1, 2, 3; safe mode turns
    /// the yellow and magenta flashes into fast flashes and replaces the steady black state with a
    /// cyan flash.
    /// </summary>
    private static readonly SwitchGenericAssignerFunction.LedValue normalLedState2 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.On,
                                                                       LedColourType.Black,
                                                                       LedColourType.Black);

    private static readonly SwitchGenericAssignerFunction.LedValue normalLedState1 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash,
                                                                       LedColourType.Yellow,
                                                                       LedColourType.Black);

    private static readonly SwitchGenericAssignerFunction.LedValue normalLedState3 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash,
                                                                       LedColourType.Magenta,
                                                                       LedColourType.Black);

    private static readonly SwitchGenericAssignerFunction.LedValue safeLedState1 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.FastFlash,
                                                                       LedColourType.Yellow,
                                                                       LedColourType.Black);

    private static readonly SwitchGenericAssignerFunction.LedValue safeLedState2 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash,
                                                                       LedColourType.Cyan,
                                                                       LedColourType.Black);

    private static readonly SwitchGenericAssignerFunction.LedValue safeLedState3 =
                            new SwitchGenericAssignerFunction.LedValue(LedStatus.FastFlash,
                                                                       LedColourType.Magenta,
                                                                       LedColourType.Black);

    private static readonly SeverityTraceSource trace =
                  new SeverityTraceSource("FaderMuteSwitchGenericAssignerFunction");

    /// <summary>
    /// Called to process input events.
    /// </summary>
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                          ValueEventArgs currentUngroupedValue,
                                          ValueEventArgs linkedRawInputVal,
                                          out bool ignoreAction)
    {

      ValueEventArgs hwSetValue = null;
      ignoreAction = false;

      // Cleared whenever the mute lock handling below produced its own result; while still true,
      // the base switch handling decides the value.
      bool allowPlain = true;

      trace.TraceEvent(TraceEventType.Verbose, 0,
                       "processing an input {0} current is {1}, {2}", linkedRawInputVal,
                       currentDisplayValue, currentUngroupedValue);

      // If the FaderMuteLock is true and the assigner input is switch
      var muteLockAssistant = TempestCentreSection.EarlyAccess.SortVector?.CurrentBoolValue.BoolValue ?? false;
      // The layout-wide mute lock function; when it is null, the lock counts as off.
      var layout = TempestCentreSection.EarlyAccess.DisposeGroup;
      
      bool muteLockIsEnabled = layout?.CurrentBoolValue.BoolValue ?? false;

      // Either mode routes Press, On and Off switch input here; any other input type or switch
      // event falls through to the base handling.
      if (muteLockAssistant || muteLockIsEnabled)
      {
        if (linkedRawInputVal is SwitchValueEventArgs switchValue)
        {
          if ((switchValue.SwitchValue == SwitchEventType.Press) ||
              (switchValue.SwitchValue == SwitchEventType.Off) ||
              (switchValue.SwitchValue == SwitchEventType.On))
          {
            // Not yet safe: turn safe on, release the switch from the layout lock if that mode is
            // active, then set the mute from the switch.
            if (!muteFunction.InSafeMode)
            {
              muteFunction.ClearQueue();

              if (muteLockIsEnabled)
              {
                layout.DisconnectResource(this);
              }

              // On and Off set the mute directly, while Press toggles it: a Press while muted
              // gives False, so the fader unmutes with safe now on.
              switch (switchValue.SwitchValue)
              {
                case SwitchEventType.On:
                  hwSetValue = BoolValueEventArgs.True;
                  break;
                case SwitchEventType.Off:
                  hwSetValue = BoolValueEventArgs.False;
                  break;
                default:
                  hwSetValue =
                        BoolValueEventArgs.GetBoolValueEventArgs(!muteFunction.CurrentBoolValue.BoolValue);
                  break;
              }

              // ignoreAction stays false, so the computed value is applied.
              allowPlain = false;
            }
            else if (muteLockIsEnabled)
            {

              // Already safe with the layout mute lock on: the press switches safe off through a
              // faked Off input from the same surface, and ignoreAction leaves the mute value as
              // it is.
              muteFunction.ResolveDatabase(forceSafeOn: true, surfaceId: linkedRawInputVal.SurfaceId);
              ignoreAction = true;
              hwSetValue = null;
              allowPlain = false;
            }
          }
        }
      }

      // Also reached when only the assistant mode is on and safe is already on, so such a press
      // gets normal switch handling.
      if (allowPlain)
      {
        hwSetValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, 
                                         linkedRawInputVal,
                                         out ignoreAction);
      }

      return hwSetValue;
    }

    /// <summary>
    /// Mute safe has changed - set the LED states to match.
    /// </summary>
    /// <param name="inSafeMode">Use true of we're in safe mode.</param>
    public void UncheckDialog(bool inSafeMode)
    {
      if (inSafeMode)
      {
        SetLedStates(safeLedState1, safeLedState2,
                     safeLedState3);
      }
      else
      {
        SetLedStates(normalLedState1, normalLedState2,
                     normalLedState3);
      }
    }
    #region PartitionTree member

    /// <summary>
    /// Turns safe off by setting it directly rather than through a faked input.
    /// </summary>
    void PartitionTree.CopyDisk()
    {
      muteFunction.ResolveDatabase();
    }

    #endregion
  }
  
  /// <summary>
  /// A VCA fader.
  /// </summary>
  class DirectoryInvoker :
        BitmapSettings, DriveInfo, ReferenceSite
  {
    private readonly FaderGainFunction gainFunction;

    
    /// <summary>
    /// Holds a StreamTable or a LockableMuteFunction, or null when the fader has no mute; every use
    /// here checks for null.
    /// </summary>
    private readonly BoolGenericFunction muteFunction;
    
    /// <summary>
    /// Added in dB to the fader gain before conversion to linear.
    /// </summary>
    private double gainOffset;
    /// <summary>
    /// Fixed at construction; when true, DSP writes may be queued on the shared collator instead of
    /// being written at once.
    /// </summary>
    private readonly bool usesCollator;
    /// <summary>
    /// Both notify flags are set only with the HasPathLive option, and only after the initial
    /// ChangeAssistant and LoadTreeNode calls, so flag changes during construction send no
    /// notification.
    /// </summary>
    private readonly bool notifyWriteToggle;
    private readonly bool notifyReadToggle;
    /// <summary>
    /// Shared by all faders; taken from EmulatorStream.PathDspWriteCollator by the first fader
    /// constructed with useCollator, then kept.
    /// </summary>
    private static EmulatorStream collator;

    /// <summary>
    /// Trace source for this object.
    /// </summary>
    public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("FaderBlock");

    public DirectoryInvoker(AssignerRegularity regularity, int regular, AutoSection autoSection,
                    double defaultGain, bool hasMute, bool enableGroupModes, string nameSuffix = null,
                    LedColourType baseColour = LedColourType.Black, bool defaultMuteLock = false,
                    bool useCollator = false) :
                    base(regularity, regular, autoSection, baseColour, false, false)
    {
      usesCollator = useCollator;

      if (usesCollator &&
          (collator == null))
      {
        collator = EmulatorStream.PathDspWriteCollator;
      }

      string suffix =
       nameSuffix??string.Empty;

      // The gain function is created first because the ChangeAssistant call below reads it; its
      // UpdateHardware calls ChangeAssistant on this fader.
      StoreFunction(gainFunction = new FaderGainFunction($"FaderGain{suffix}", regularity, regular, 0,
                                                     new RealValueEventArgs(defaultGain), this,
                                                     enableGroupModes), LedColourType.Black);

      if (hasMute)
      {
        // With mute safe, the mute is a StreamTable wired to a FormManager; without it, a
        // LockableMuteFunction is paired with a mute lock function whose default comes from
        // defaultMuteLock.
        if (Options.Options.HasMuteSafe)
        {
          FormManager safe = new FormManager($"FaderSafe{suffix}", regularity, regular, 0,
                                             BoolValueEventArgs.False, this);
          StoreFunction(safe, LedColourType.Magenta);
          var safeMute = new StreamTable($"FaderMute{suffix}", regularity, regular, 0,
                                         BoolValueEventArgs.False, this, safe);
          var mute = safeMute;
          muteFunction = safeMute;
          StoreFunction(mute, LedColourType.Yellow);
        }
        else
        {
          LockableMuteFunction plainMute = new LockableMuteFunction($"FaderMute{suffix}", regularity, regular, 0,
                                          BoolValueEventArgs.False, this);
          LockableMuteFunction lockedMute = plainMute;
          var mute = plainMute;
          muteFunction = plainMute;
          StoreFunction(mute, LedColourType.Yellow);
          StoreFunction(new ViewAttribute($"FaderMuteLock{suffix}", regularity,
                                              regular, 0,
                                              BoolValueEventArgs.GetBoolValueEventArgs(defaultMuteLock),
                                              lockedMute));
        }
      }

      // Triggering this function calls ZeroGain, which sets the fader to 0 dB.
      StoreFunction(new LedEventTriggerSwitchGenericFunction($"FaderToZero{suffix}", regularity,
                                                       regular, 0,
                                                       StandardLegends.ZeroGainLegends, ZeroGain,
                                                       LedStatus.Flash,
                                                       LedStatus.On));
      
      // Initialises both flags and pushes the starting gain to the DSP if a block is allocated.
      ChangeAssistant();
      LoadTreeNode();

      if (Options.Options.HasPathLive)
      {
        notifyWriteToggle = XmlFileDesigner.CleanAspect(regularity);
        notifyReadToggle = XmlFileDesigner.CheckComponent(regularity);
      }
    }

    /// <summary>
    /// Contains true when this fader is muted.
    /// </summary>
    public bool SelectPartition
    {
      get => readToggle;
      private set
      {
        // Only a real change raises queryHeaderAndreasonCount and, when enabled, notifies
        // XmlFileDesigner with this fader's regularity.
        if (value != readToggle)
        {
          readToggle = value;
          OnReadToggleChanged();
          
          if (notifyReadToggle)
          {
            XmlFileDesigner.BatchBuildEmulator(Regularity);
          }
        }
      }
    }

    /// <summary>
    /// Contains true when this fader's gain is below the low gain threshold.
    /// </summary>
    public bool DeployBitmap
    {
      get => writeToggle;
      private set
      {
        // Same change-only rule as SelectPartition, raising namesLengthAndreasonCount and the
        // DeployCommand notification.
        if (value != writeToggle)
        {
          writeToggle = value;
          OnWriteToggleChanged();
          if (notifyWriteToggle)
          {
            XmlFileDesigner.DeployCommand(Regularity);            
          }
        }
      }
    }

    /// <summary>
    /// Raised when SelectPartition changes.
    /// </summary>
    public event System.EventHandler<System.EventArgs> queryHeaderAndreasonCount;

    private bool readToggle;
    private void OnReadToggleChanged()
    {
      System.EventHandler<System.EventArgs> handler = queryHeaderAndreasonCount;
      handler?.Invoke(this, System.EventArgs.Empty);
    }

    private bool writeToggle;

    /// <summary>
    /// Raised when DeployBitmap changes.
    /// </summary>
    public event System.EventHandler<System.EventArgs> namesLengthAndreasonCount;

    private void OnWriteToggleChanged()
    {
      System.EventHandler<System.EventArgs> handler = namesLengthAndreasonCount;
      handler?.Invoke(this, System.EventArgs.Empty);
    }

    private FaderProcessBlock DspFader
    {
      // Null when messageList holds no block or holds something other than a FaderProcessBlock.
      get { return messageList as FaderProcessBlock; }
      set { messageList = value; }
    }

    /// <summary>
    /// Returns the mute function.
    /// </summary>
    public BoolGenericFunction LoadClient => muteFunction;

    /// <summary>
    /// Returns the gain function.
    /// </summary>
    public RealGenericFunction CleanMemory => gainFunction;

    /// <summary>
    /// Get the fader's associated Grouping.
    /// </summary>
    public MasterSlaveGenericGrouping BuildTextFile
    {
      get
      {
        // Null when there is no mute or its grouping isn't a MasterSlaveGenericGrouping; the
        // gain's grouping is never returned.
        MasterSlaveGenericGrouping grouping = null;

        if (muteFunction != null)
        {
          grouping = muteFunction.GenericGrouping as MasterSlaveGenericGrouping;
        }

        return grouping;
      }
    }

    /// <summary>
    /// Set the base colour of the gain control.
    /// </summary>
    public void CopyView(LedColourType colour)
    {
      gainFunction.GenericAssignerFunction.SetBaseColour(colour, true);
    }

    protected override void DisposeMenu()
    {
      // Allocation takes the same lock as gain writes and reads, so none of them runs while the
      // block is being replaced.
      lock (cancelList)
      {        
        if (Options.Options.HasPathAutoMix)
        {
          // HasPathAutoMix chooses the pool; SaveFunction reads the same option to return the
          // block to the pool it came from.
          DspFader = DspEngine.AddCommand.AutoFaders.Allocate();
        }
        else
        {
          DspFader = DspEngine.AddCommand.Faders.Allocate();
        }
      }
    }

    protected override void SaveFunction()
    {
      lock (cancelList)
      {
        if (DspFader != null)
        {
          if (Options.Options.HasPathAutoMix)
          {
            DspEngine.AddCommand.AutoFaders.Free(DspFader as AutoFaderProcess);
          }
          else
          {
            DspEngine.AddCommand.Faders.Free(DspFader as FaderProcess);
          }          
        }

        // Cleared even when already null, so later gain writes are skipped and HideComponent
        // reports unity.
        DspFader = null;
      }
    }

    private void ZeroGain()
    {
      gainFunction.SetValue(new RealValueEventArgs(0));
    }

    /// <summary>
    /// Updates the DSP and the muted state.
    /// </summary>
    public void LoadTreeNode()
    {
      // The DSP write, or its queuing, happens before the flag changes, so muted-change handlers
      // run after it.
      ReduceForm();

      bool muted = (muteFunction != null) && muteFunction.CurrentBoolValue.BoolValue;

      SelectPartition = muted;
    }

    /// <summary>
    /// Updates the DSP and the low gain state.
    /// </summary>
    public void ChangeAssistant()
    {
      ReduceForm();

      // Strictly below the threshold: -60 dB sets the flag, exactly -50 dB clears it.
      bool lowGain = gainFunction.CurrentRealValue.RealValue < FaderGainFunction.firstFilter;

      DeployBitmap = lowGain;
    }

    /// <summary>
    /// Configures the value to add to the fader when calculating dsp gain.
    /// </summary>
    public void AllocateMenu(double offset)
    {
      gainOffset = offset;
      ReduceForm();
    }

    /// <summary>
    /// When the collator is in use and EmulatorStream.SortVector() returns true, only
    /// slave-regularity faders are queued on the collator and other faders skip the write entirely;
    /// otherwise the gain is written at once.
    /// </summary>
    public void ReduceForm()
    {
      if (usesCollator &&
          EmulatorStream.SortVector())
      {
        if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
        {
          collator.QuoteActivity(this);
        }
      }
      else
      {
        ProcessGroup();
      }
    }

    private double CalculateGain()
    {
      double gain = 0d;

      // A muted fader gets linear 0; otherwise gain plus offset is converted, so a gain of -6 dB
      // with an offset of +2 converts -4 dB.
      if ((muteFunction == null || (!muteFunction.CurrentBoolValue.BoolValue)))
      {
        gain = ProcessingBlockUtils.DBToGain(gainFunction.CurrentRealValue.RealValue + gainOffset);
      }

      return gain;
    }

    public void ProcessGroup(int channel = 0)
    {
      lock (cancelList)
      {
        // Nothing is written when no DSP block is allocated.
        if (DspFader != null)
        {
          var gain = CalculateGain();
          DspFader.Gain = gain;
          nameToken.TraceEvent(TraceEventType.Verbose,
                               0,
                               "Updated \"{0} {1}\" Fader DSP with gain {2}", Regularity, Regular, gain);
        }
      }
    }
    
    double DriveInfo.HideComponent(int channel)
    {
      // Unity is reported when no DSP block is allocated.
      double gain = 1d;
      
      lock (cancelList)
      {
        if (DspFader != null)
        {
          gain = DspFader.Gain;
        }
      }

      return gain;
    }

    double DriveInfo.RebuildWindow(int channel)
    {
      // Computed from current values, so it can differ from HideComponent while a write is queued
      // or no block exists.
      return CalculateGain();
    }
  }

  /// <summary>
  /// Fader mute safe function.
  /// </summary>
  class FormManager : BoolGenericFunction
  {
    private readonly DirectoryInvoker fader;
    public FormManager(string name,
                AssignerRegularity regularity, int regular, int index, BoolValueEventArgs defaultValue,
                DirectoryInvoker owner)
                : base(defaultValue, false)
    {
      // Uses no-storage and no-grouping components, unlike the mute it protects.
      SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index,
                                                     legends, this),
                   new NoGenericStorage(this), new NoGenericGrouping(this));
      fader = owner;
    }

    /// <summary>
    /// Initialised with the type, so it is ready before any constructor passes it on.
    /// </summary>
    private static readonly string[] legends = new string[] {"Safe", "Mute Safe"};

    /// <summary>
    /// Update the hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
      DirectoryInvoker.nameToken.TraceEvent(TraceEventType.Verbose,
                                    0,
                                    "FaderSafeFunction: Update Hardware called with value {0}", CurrentBoolValue);
      
      // Each hardware update raises firstIdAndreasonCount, which StreamTable handles by calling
      // HidePath.
      AddAction();
    }

    /// <summary>
    /// Raised when this function is set.
    /// </summary>
    public event System.EventHandler firstIdAndreasonCount;
    protected virtual void AddAction()
    {
      System.EventHandler handler = firstIdAndreasonCount;
      handler?.Invoke(this, System.EventArgs.Empty);
    }
  }
}
