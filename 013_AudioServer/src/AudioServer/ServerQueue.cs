/*
 * Controls one DSP auto-BPM process block: it creates the generic functions for its parameters,
 * allocates and frees an AutoBpmProcess through the DSP engine, and writes each parameter value to
 * that process while one is allocated. Every parameter writer goes through the Clock property
 * under the cancelList lock and does nothing while Clock is null. In a group, slave blocks publish
 * their process number and the master subscribes to the engine's data push for the first such
 * number. Each detected value is then clamped, shown on the master and its slaves, and forwarded
 * to the tempo function unless paused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;
using AudioUtilsLib = PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.NetworkTypes.Enums;
using AutoBpmDataPushReceiver = global::AudioEngine.AutoBpmDataPushReceiver;

namespace AudioServer
{
  internal class ServerQueue : BitmapSettings, OutlineQueue, MethodService, GroupInfo, TeltanexHelper, MemoryQueue
  {
    /// <summary>
    /// Bounds used to clamp both the detected value and the tempo passed to SplitEditor; 60000
    /// divided by them gives 500 and 30, the range given to the min and max BPM functions.
    /// </summary>
    private const float AutoBpmMinValue = 120;
    private const float AutoBpmMaxValue = 2000;

    public static readonly SeverityTraceSource Log = new SeverityTraceSource("AutoBpmBlock");

    /// <summary>
    /// Typed view of the inherited messageList; the getter yields null when nothing is stored or
    /// the stored object is not an AutoBpmProcess, and the writers below read it under the
    /// cancelList lock.
    /// </summary>
    private AutoBpmProcess Clock
    {
      get { return messageList as AutoBpmProcess; }
      set { messageList = value; }
    }

    private readonly OutlineAttribute nextLock;
    private readonly AspectType variable;
    private readonly HpfFreqGenericFunction activeLock;
    private readonly ConnectionTree syncObjectInitialized;
    private readonly AspectHelper captionMap;
    private readonly SensitivityGenericFunction firstId;
    private readonly SmoothingGenericFunction userDataCount;
    private readonly ConnectionSet rootHandler;
    private readonly LineLayout previousUri;
    private readonly PluginDictionary containerEnabled;
    private readonly AssemblyCollection previousSession;
    private readonly AudioBlockGroupAwareMeterAssignerFunction rootCancel;
    private readonly ConfigQueue urlPosition;

    /// <summary>
    /// Last detected value after clamping, also copied into slaves by their master; it starts at
    /// the upper bound until the first data push arrives.
    /// </summary>
    private float timerInitialized = AutoBpmMaxValue;
    /// <summary>
    /// Process number whose pushed data is read: a slave stores its own Clock.Num here, a master
    /// stores the first one found among its slaves, and null means no data is read.
    /// </summary>
    private int? valuesCollection;

    /// <summary>
    /// Solo bus feed last handed in through FormatPath, tested later in OrderDeployment.
    /// </summary>
    private SoloBusToFeed nextReason;

    public ServerQueue(AssignerRegularity activeSession, int parentLock, AutoSection optionsCache)
      : base(activeSession, parentLock, optionsCache, LedColourType.Purple, false)
    {
      AddGroupAwareFunction();
      // Tempo function: detected values are forwarded to it, its UnregisterPage result feeds the
      // detected display, its UnregisterPartition result is injected as the pulse time, and it is
      // the only item ConnectSelection yields.
      urlPosition = new ConfigQueue(activeSession, parentLock, 0,
           this,
           this,
           "AutoBpmTempoDelayTime",
           1000,
           AutoBpmMinValue,
           AutoBpmMaxValue,
           "AutoBpmTempoLink",
           false,
           "AutoBpmDspDelayTime",
           "AutoBpmNote", NoteValueUtilities.DefaultNoteValue, false);

      StoreFunction(nextLock = new OutlineAttribute("AutoBpmSignalType", activeSession, parentLock, 0, this));
      StoreFunction(variable = new AspectType("AutoBpmPause", activeSession, parentLock, 0, this));
      StoreFunction(activeLock = new HpfFreqGenericFunction("AutoBpmHpfFreq", activeSession, parentLock, 0, this));
      StoreFunction(syncObjectInitialized = new ConnectionTree("AutoBpmLpfFreq", activeSession, parentLock, 0, this));
      StoreFunction(firstId = new SensitivityGenericFunction("AutoBpmSensitivity", activeSession, parentLock, 0, this));
      StoreFunction(userDataCount = new SmoothingGenericFunction("AutoBpmSmoothing", activeSession, parentLock, 0, this));
      // Min and max BPM functions both take the bounds 30 and 500, matching 60000 divided by the
      // clamp limits 2000 and 120.
      StoreFunction(rootHandler = new ConnectionSet("AutoBpmMinBpm", activeSession, parentLock, 0, this, 30, 500));
      StoreFunction(previousUri = new LineLayout("AutoBpmMaxBpm", activeSession, parentLock, 0, this, 30, 500));
      
      StoreFunction(captionMap = new AspectHelper("AutoBpmFiltIn", activeSession, parentLock, 0, this));
      // The solo function is stored with a yellow LED colour, and a momentary variant under the
      // same name is created next.
      StoreFunction(containerEnabled = new PluginDictionary("AutoBpmSolo", activeSession, parentLock, 0, this), LedColourType.Yellow);
      new LatchToMomentarySwitch("AutoBpmSolo", Regularity, Regular, 0, "AutoBpmSolo.Momentary", true, null);

      // Setup auto BPM signal enumeration
      new EnumToSwitch<AutoBpmSignalType>("AutoBpmSignalType", activeSession, parentLock, 0, "AutoBpmSignalTypeCycle", new[] { "Type", "Signal Type" }, null, null
        );

      // Add in new specific buttons for the different types.
      new EnumToSwitch<AutoBpmSignalType>("AutoBpmSignalType", activeSession, parentLock, 0, "AutoBpmSimplePercussiveSignal", new[] { "Smpl", "Spml Perc", "Simple Percussive" }, AutoBpmSignalType.SimplePercussive
        );
      // Like the switch above, this one selects a single member of the signal-type enum, Complex,
      // on the same AutoBpmSignalType function.
      new EnumToSwitch<AutoBpmSignalType>("AutoBpmSignalType", activeSession, parentLock, 0, "AutoBpmComplexSignal", new[] { "Cplx", "Complex" }, AutoBpmSignalType.Complex
        );

      // Detected-value display, built with the same range arguments as the tempo function;
      // DeleteEmulator sends values to it.
      StoreAssignerFunction(previousSession = new AssemblyCollection("AutoBpmDetectedBpm", activeSession, parentLock, 0,
        1000, AutoBpmMinValue, AutoBpmMaxValue, this));

      // Beat meter whose output SortTeltanex marks valid only while the signal type is Complex.
      StoreAssignerFunction(rootCancel = new AudioBlockGroupAwareMeterAssignerFunction("AutoBpmBeatMeter", activeSession, parentLock, 0, this));
      
      SelectDrive("AutoBpmIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

      // Set dynamic input validity constraints.
      windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);

      AddResetFunction("AutoBpmReset");

      // Only masters react to changes of their slave groups, recomputing in OrderLine which
      // slave's data to read.
      if (Regularity.IsMasterRegularity())
      {
        GroupingAwareFunction.SlaveGroupsChangedEvent += InitValueProvider;
      }
    }

    public override int NumOutputs
    {
      get { return 2; }
    }

    public override int NumInputs
    {
      get { return 1; }
    }

    private void PrintPath()
    {
    }

    /// <summary>
    /// Takes a process from the engine's pool, then lets OrderLine publish its number, inside the
    /// same lock the parameter writers take.
    /// </summary>
    protected override void DisposeMenu()
    {
      lock (cancelList)
      {
        Clock = AudioUtilsLib.DspEngine.AddCommand.AutoBpms.Allocate();
        OrderLine();
      }
    }

    /// <summary>
    /// Returns the process to the pool and clears Clock before OrderLine runs, so a slave publishes
    /// null and its master can stop reading pushes.
    /// </summary>
    protected override void SaveFunction()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          AudioUtilsLib.DspEngine.AddCommand.AutoBpms.Free(Clock);
          Clock = null;
        }
        OrderLine();
      }
    }

    /// <summary>
    /// Handler for the master's SlaveGroupsChangedEvent; sender and event arguments are ignored.
    /// </summary>
    private void InitValueProvider(object activeSession, EventArgs parentLock)
    {
      OrderLine();
    }

    /// <summary>
    /// Keeps a master subscribed to the engine's data push while some slave has a process number; a
    /// slave records its own number and then asks its masters to recompute.
    /// </summary>
    private void OrderLine()
    {
      if (Regularity.IsMasterRegularity())
      {
        // First slave ServerQueue that has a number, or null when none has one or there are no
        // slaves.
        var node = GroupingAwareFunction.GetSlaveBlocks().OfType<ServerQueue>().Where(ct => ct.valuesCollection.HasValue).Select(ct => ct.valuesCollection).FirstOrDefault();
        // True only when the master goes from no number to a number or back: null to 5 gives true,
        // 5 to 7 gives false, since InsertControl reads valuesCollection on every push and needs
        // no resubscription.
        var stop = node.HasValue != valuesCollection.HasValue;
        valuesCollection = node;

        if (stop)
        {
          // Removing first means this path never adds the handler twice; removing a handler that
          // was never added does nothing for a C# event.
          AudioUtilsLib.DspEngine.AddCommand.AutoBpmDataPushReceiver.DataReceived -= InsertControl;
          if (valuesCollection.HasValue)
          {
            AudioUtilsLib.DspEngine.AddCommand.AutoBpmDataPushReceiver.DataReceived += InsertControl;
          }
        }
      }
      else if (Regularity.IsSlaveRegularity())
      {
        // Publishes this slave's process number, or null when none is allocated, then has each
        // master re-run the master branch to pick it up.
        valuesCollection = Clock != null ? Clock.Num : (int?) null;
        foreach (var function in GroupingAwareFunction.GetMasterBlocks().OfType<ServerQueue>())
        {
          function.OrderLine();
        }
      }
    }

    /// <summary>
    /// Subscribed only from the master branch of OrderLine: reads the pushed entry for
    /// valuesCollection, clamps it so 2500 becomes 2000 and 50 becomes 120, shows it on this block
    /// and every slave, and forwards it to the tempo function.
    /// </summary>
    private void InsertControl(AutoBpmDataPushReceiver activeSession)
    {
      if (valuesCollection.HasValue)
      {
        var data = activeSession.GetValue(valuesCollection.Value);
        timerInitialized = data.RangeLimit(AutoBpmMinValue, AutoBpmMaxValue);
        DeleteEmulator();

        foreach (var inputAutoBpm in GroupingAwareFunction.GetSlaveBlocks().OfType<ServerQueue>())
        {
          // Slaves get the value directly from the master rather than reading pushes themselves,
          // so their displays follow the master.
          inputAutoBpm.timerInitialized = timerInitialized;
          inputAutoBpm.DeleteEmulator();
        }

        // While pause is on, the displays still update but the tempo function is left unchanged.
        if (!variable.CurrentBoolValue.BoolValue)
        {
          urlPosition.DeployWindow(timerInitialized);
        }
      }
    }

    /// <summary>
    /// Shows the tempo function's UnregisterPage conversion of the current detected value on the
    /// detected display.
    /// </summary>
    private void DeleteEmulator()
    {
      previousSession.SendToDisplays(new RealValueEventArgs(urlPosition.UnregisterPage(timerInitialized)));
    }

    /// <summary>
    /// Keeps the feed so later OrderDeployment calls test against it, then calls NavigateActivator
    /// on the solo function.
    /// </summary>
    void GroupInfo.FormatPath(SoloBusToFeed activeSession)
    {
      nextReason = activeSession;
      containerEnabled.NavigateActivator();
    }

    bool TeltanexHelper.OrderDeployment(AssignerRegularity activeSession, int parentLock)
    {
      return SoloFeedHelpers.FeedsSoloBus(nextReason, activeSession, parentLock);
    }

    /// <summary>
    /// Process output slot 1 read under the lock, or null when no process is allocated.
    /// </summary>
    int? TeltanexHelper.QuoteConfig()
    {
      int? number = null;
      lock (cancelList)
      {
        if (Clock != null)
        {
          number = Clock.GetOutputSlot(1);
        }
      }
      return number;
    }

    void TeltanexHelper.AllocateBuilder()
    {
      containerEnabled.NavigateActivator();
    }

    IPannerGains TeltanexHelper.NavigateMemory()
    {
      return null;
    }

    void OutlineQueue.ExitPlugin(int activeSession)
    {
    }

    IEnumerable<FormResolver> MethodService.ConnectSelection
    {
      get
      {
        yield return urlPosition;
      }
    }

    /// <summary>
    /// Takes a tempo as a period in milliseconds, clamps it to 120..2000 and converts it to BPM as
    /// 60000 divided by it. When that BPM lies outside the min or max BPM function, the function is
    /// widened: 2000 gives 30 and lowers a min of 40 to 30. The tempo function's
    /// UnregisterPartition conversion is then injected into the process.
    /// </summary>
    public void SplitEditor(double activeSession)
    {
      activeSession = activeSession.RangeLimit(AutoBpmMinValue, AutoBpmMaxValue);
      var val = 60000.0 / activeSession;
      if (val < rootHandler.CurrentRealValue.RealValue)
      {
        rootHandler.SetValue(new RealValueEventArgs(val));
      }
      if (val > previousUri.CurrentRealValue.RealValue)
      {
        previousUri.SetValue(new RealValueEventArgs(val));
      }
      lock (cancelList)
      {
        if (Clock != null)
        {
          Clock.InjectPulseTime(urlPosition.UnregisterPartition(activeSession));
        }
      }
      // A master repeats the call on each slave, so the group ends up with the same tempo and the
      // same widened limits.
      if (Regularity.IsMasterRegularity())
      {
        foreach (var blk in GroupingAwareFunction.GetSlaveBlocks().OfType<ServerQueue>())
        {
          blk.SplitEditor(activeSession);
        }
      }
    }

    /// <summary>
    /// Each writer from here copies one function's current value into the process under the lock
    /// and traces it; when no process is allocated the value is not written and waits for a later
    /// call.
    /// </summary>
    public void CloneClient()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          double value = syncObjectInitialized.CurrentRealValue.RealValue;
          var valueF = (float)value;
          Clock.LpfFreq = valueF;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". Written DSP value LpfFreq={2}", Regularity, Regular, valueF);
        }
      }
    }
    public void UnregisterQueue()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          double value = activeLock.CurrentRealValue.RealValue;
          var valueF = (float)value;
          Clock.HpfFreq = valueF;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". Written DSP value HpfFreq={2}", Regularity, Regular, valueF);
        }
      }
    }
    public void CopyDrive()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          bool value = captionMap.CurrentBoolValue.BoolValue;
          Clock.FiltInState = value;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateFiltInState() called for \"{0} {1}\". Written DSP value FiltInState={2}", Regularity, Regular, value);
        }
      }
    }
    public void UnregisterPane()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          double value = firstId.CurrentRealValue.RealValue;
          // Divided by 100, so a GUI value of 50 is written as 0.5.
          var valueF = (float)(value / 100);
          Clock.Sensitivity = valueF;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateSensitivity() called for \"{0} {1}\". GUI value {2}, written DSP value Sensitivity={3}", Regularity, Regular, value, valueF);
        }
      }
    }
    public void AllocateVector()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          bool value = variable.CurrentBoolValue.BoolValue;
          Clock.Pause = value;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdatePause() called for \"{0} {1}\". Written DSP value Pause={2}", Regularity, Regular, value);
        }
      }
    }
    /// <summary>
    /// Complex selects frequency-domain detection, invalidates the sensitivity control and
    /// validates the beat meter output; these validity changes happen even with no process
    /// allocated, and only the DSP flag needs one.
    /// </summary>
    public void SortTeltanex()
    {
      var useFreqDomain = nextLock.CurrentEnumValue.EnumValue == AutoBpmSignalType.Complex;
      firstId.GenericAssignerFunction.SetValidity(!useFreqDomain);
      rootCancel.SetOutputValidity(useFreqDomain ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);

      lock (cancelList)
      {
        if (Clock != null)
        {
          Clock.UseFreqDomain = useFreqDomain;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateUseFreqDomain() called for \"{0} {1}\". Written DSP value UseFreqDomain={2}", Regularity, Regular, useFreqDomain);
        }
      }
    }
    public void OpenServer()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          double value = userDataCount.CurrentRealValue.RealValue;
          // Same scaling as sensitivity: a GUI value of 25 is written as 0.25.
          var valueF = (float)(value / 100);
          Clock.Smoothing = valueF;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateSmoothing() called for \"{0} {1}\". GUI value {2}, written DSP value Smoothing={3}", Regularity, Regular, value, valueF);
        }
      }
    }
    /// <summary>
    /// The minimum BPM sets the longest pulse: 30 BPM gives 2000 ms, and a value of 0 would give
    /// positive infinity.
    /// </summary>
    public void LoadOutline()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          double value = rootHandler.CurrentRealValue.RealValue;
          var minPulseMs = 60000.0 / value;
          Clock.MaxPulseMs = minPulseMs;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateMinBpm() called for \"{0} {1}\". GUI value {2}, written DSP value MaxPulseMs={3}", Regularity, Regular, value, minPulseMs);
        }
      }
    }
    /// <summary>
    /// The maximum BPM sets the shortest pulse: 500 BPM gives 120 ms.
    /// </summary>
    public void DisposeNode()
    {
      lock (cancelList)
      {
        if (Clock != null)
        {
          var value = previousUri.CurrentRealValue.RealValue;
          var maxPulseMs = 60000 / value;
          Clock.MinPulseMs = maxPulseMs;
          Log.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateMaxBpm() called for \"{0} {1}\". GUI value {2}, written DSP value MinPulseMs={3}", 
            Regularity, Regular, value, maxPulseMs);
        }
      }

    }

    public void RemoveIcon()
    {
      rootCancel.UpdateMeterSourceInfo();
    }

    #region Fields

    FormatComponent TeltanexHelper.CleanEditor
    {
      get { return FormatComponent; }
    }

    #endregion
  }

  /// <summary>
  /// Signal-type function defaulting to SimplePercussive; each hardware update calls SortTeltanex
  /// on its owner, so a type change updates control validity and the frequency-domain flag.
  /// </summary>
  internal class OutlineAttribute : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AutoBpmSignalType>
  {
    public OutlineAttribute(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, ServerQueue valuesPosition)
      : base(outputLength)
    {
      dataInitialized = valuesPosition;

      SetFunctions(new EnumGenericAssignerFunction<PRIRORA.NetworkTypes.AutoBpmSignalType>(activeSession, parentLock, optionsCache, managerCollection,
        Names,
        this, DisplayAs.DisplayAsEnum),
        new SnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
        new LinkToMasterSlaveGenericGrouping(this)
      );
    }

    private static readonly string[] Names = new[] { "Type", "Signal Type" };
    private static readonly EnumValueEventArgs<PRIRORA.NetworkTypes.AutoBpmSignalType> outputLength = EnumValueEventArgs<PRIRORA.NetworkTypes.AutoBpmSignalType>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.AutoBpmSignalType.SimplePercussive);

    private readonly ServerQueue dataInitialized;

    private void DeleteAspect()
    {

    }

    protected override void UpdateHardware()
    {
      dataInitialized.SortTeltanex();
    }
  }
}
