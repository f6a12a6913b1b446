/*
 * Defines five generic functions, each pairing a value (real, bool or enum) with an assigner
 * control, a storage policy and a grouping policy through SetFunctions. Each UpdateHardware
 * override does no DSP work itself and forwards to a method on its owner. For ReferenceList the
 * owner is a StubList; for the other four it is a DomainEventArgs. ReferenceEventArgs and
 * ActionInfo are kept in the showfile, while NodeSet and StreamSite use no storage. StreamSite can
 * also switch into an alternate mode, where its display and input validity come from values its
 * owner sets.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
 internal class ReferenceList : RealGenericFunction
 {
  /// <summary>
  /// Label set handed to the knob assigner.
  /// </summary>
  static readonly string[] labels = new[] { "Freq", "Xover Freq", "Bass Management Crossover Freq" };

  private static readonly RealValueEventArgs defaultValue
   = new RealValueEventArgs(80);

  // Construction
  public ReferenceList(
   string name,
   AssignerRegularity regularity, int index, int subIndex,
   StubList owner)
   : base(defaultValue, 40, 120 )
  {
   this.owner = owner;

   
   // Knob on a log10 scale shown in Hz and hard-linked; snapshot storage resolves through
   // owner.ResolveDeployment and grouping is relative master/slave.
   SetFunctions(new KnobGenericAssignerFunction(name, regularity,
    index, subIndex, DisplayAs.lightBlue, labels, this, false,
    ScaleType.ScaleLog10,double.NaN,  double.NaN, 1, DisplayUnits.Hz, KnobGenericAssignerFunction.LinkBehaviour.hardLink, false, false),
    new FactorRealSnapshotStorageGenericStorage(this, owner.ResolveDeployment, null),
    new FactorRelativeMasterSlaveGenericGrouping(this, null)
    );
  }
  
  // Must overload. This method is called when hardward must be updated
  // with new function value
  protected override void UpdateHardware()
  {
   // Logs through StubList's shared trace source before the owner applies the new value.
   StubList.captionID.TraceEvent(TraceEventType.Verbose, 0,
                   "MultiFormatMonitoringBassMgmtCrossoverFreqFunction: Update Hardware called with value {0}",
                   CurrentRealValue.RealValue);
    owner.JoinPane();

  }

  readonly StubList owner;
 }

 internal class ReferenceEventArgs : BoolGenericFunction
 {
  static readonly string[] labels = new[] { "IsoM", "Iso M-M", "Alt Iso M-M" };

  private static readonly BoolValueEventArgs defaultValue
   = BoolValueEventArgs.False;

  // Construction
  public ReferenceEventArgs(
   string name,
   AssignerRegularity regularity, int index, int subIndex,
   DomainEventArgs owner)
   : base(defaultValue, false)
  {
   this.owner = owner;

   
   // Plain switch whose state is saved in the showfile in compact form and never grouped.
   SetFunctions(new SwitchGenericAssignerFunction(name, regularity,
    index, subIndex, labels, this),
    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.gpiCompact),
    new NoGenericGrouping(this)
    );
  }
  
  // Must overload. This method is called when hardward must be updated
  // with new function value
  protected override void UpdateHardware()
  {
   owner.PublishDomain();
  }

  readonly DomainEventArgs owner;
 }

 internal class ActionInfo : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>
 {
  static readonly string[] labels = new[] { "APFL", "Alt PFL" };

  // APFL function
  private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource> defaultValue
   = new EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>(AudioProcessingAssignerArgs.MonitorSectionPFLSource.defaultSource);

  // Construction
  public ActionInfo(
   string name,
   AssignerRegularity regularity, int index, int subIndex,
   DomainEventArgs owner)
   : base(defaultValue)
  {
   this.owner = owner;

   
   // The enum selection is shown in the red-round-yellow style and saved in the showfile.
   SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>(name, regularity,
    index, subIndex, labels, this, DisplayAs.redRoundYellow),
    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.gpiCompact),
    new NoGenericGrouping(this)
    );
  }
  
  readonly DomainEventArgs owner;	
 
  // Must overload. This method is called when hardward must be updated
  // with new function value
  protected override void UpdateHardware()
  {
   owner.InsertDisk();
  }
 }

 internal class NodeSet : BoolGenericFunction
 {
  static readonly string[] labels = new[] { "Dim", "Dim State" };

  // Global Dim button behaviour
  static readonly SwitchGenericAssignerFunction.LedValue globalDimLed = new SwitchGenericAssignerFunction.LedValue(LedStatus.flashing, LedColourType.red, LedColourType.none); // Global Dim active (flashing)

  // Individual Dim button behaviour
  static readonly SwitchGenericAssignerFunction.LedValue localDimLed = new SwitchGenericAssignerFunction.LedValue(LedStatus.on, LedColourType.none, LedColourType.none); // led on for as long as this switch pressed

  // Dim off
  private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

  // Construction
  public NodeSet(
   string name,
   AssignerRegularity regularity, int index, int subIndex,
   DomainEventArgs owner)
   : base(defaultValue, false)
  {
   this.owner = owner;

   // The switch assigner is kept so RemovePage can change its LED states later.
   SetFunctions(switchFunction = new SwitchGenericAssignerFunction(name, regularity,
    index, subIndex, labels, this),
    new NoGenericStorage(this),
    new NoGenericGrouping(this));
  }
  readonly SwitchGenericAssignerFunction switchFunction;



  // Must overload. This method is called when hardward must be updated
  // with new function value
  protected override void UpdateHardware()
  {
   owner.ReduceDeployment();
  }

  /// <summary>
  /// Sets only the middle LED state: flashing red for global dim, steady on for local dim. The
  /// nulls are passed for the other two state slots.
  /// </summary>
  public void RemovePage(bool globalDim)
  {
   switchFunction.SetLedStates(null, globalDim ? globalDimLed : localDimLed, null);
  }

  readonly DomainEventArgs owner;
 }

 internal class StreamSite : BoolGenericFunction
 {
  static readonly string[] labels = new[] { "PFL", "PFL To Main" };

  private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

  // Construction
  public StreamSite(
   string name,
   AssignerRegularity regularity, int index, int subIndex,
   DomainEventArgs owner)
   : base(defaultValue, false)
  {
   // The owner must exist; UpdateHardware and CloseBuilder call into it without a null check.
   PriroraAssert.Assert(null != owner);
   SetFunctions(new BookmarkProvider(name, regularity,
    index, subIndex, labels, this),
    new NoGenericStorage(this),
    new NoGenericGrouping(this)
    );
   this.owner = owner;
  }

  /// <summary>
  /// Changed only through DisableTemplate.
  /// </summary>
  public bool AlternateAction { get; private set; }

  /// <summary>
  /// Forwards raw switch events to the owner without changing this function's value.
  /// </summary>
  internal void CloseBuilder(SwitchValueEventArgs args)
  {
   owner.UpdateVector(args);

  }
  // Must overload. This method is called when hardward must be updated
  // with new function value
  protected override void UpdateHardware()
  {
   owner.CloseCommand();
  }
  

  /// <summary>
  /// In alternate mode, the display is forced to alternateState and input takes alternateValidity.
  /// Otherwise the forced display is cleared with null and input is set to disabled.
  /// </summary>
  void UpdateAlternateDisplay()
  {
   GenericAssignerFunction.ForceDisplay(AlternateAction ? BoolValueEventArgs.GetBoolValueEventArgs(alternateState) : null );
   ((AssignerFunction)GenericAssignerFunction).SetInputValidity(AlternateAction ? alternateValidity : InputValidity.disabled, true);
  }

  /// <summary>
  /// Acts only on a real change of mode. Entering alternate mode while the value is true first sets
  /// it to false with manual origin, so the switch doesn't stay latched under the alternate
  /// display.
  /// </summary>
  public void DisableTemplate(bool alternate)
  {
   if (alternate != AlternateAction)
   {
    AlternateAction = alternate;

    if (AlternateAction && CurrentBoolValue.BoolValue)
    {
     this.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.fnvManual);
    }
    UpdateAlternateDisplay();
   }
  }

  /// <summary>
  /// Always records the values, but refreshes the display only in alternate mode. Values set
  /// earlier take effect the next time DisableTemplate(true) is called.
  /// </summary>
  public void OpenDirectory(bool state, InputValidity validity)
  {
   alternateState = state;
   alternateValidity = validity;

   if (AlternateAction)
   {
    UpdateAlternateDisplay();
   }

  }

  bool alternateState;
  /// <summary>
  /// Starts disabled, so entering alternate mode before any OpenDirectory call leaves input
  /// disabled.
  /// </summary>
  InputValidity alternateValidity = InputValidity.disabled;

  readonly DomainEventArgs owner;
 }
}
