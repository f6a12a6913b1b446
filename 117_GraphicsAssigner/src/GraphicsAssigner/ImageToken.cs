#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;

#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements an On Values function that maps a list of values through a Path Num Map.
  /// </summary>
  public class ImageToken : AssignerFunction
  {
    #region Fields
    /// <summary>
    /// Shared LED and empty-list arguments spare an allocation on every update.
    /// </summary>
    private static readonly LedValueEventArgs ledOnEventArgs = LedValueEventArgs.Create(LedStatus.On);
    private static readonly LedValueEventArgs ledOffEventArgs = LedValueEventArgs.Create(LedStatus.Off);
    private static readonly List<int> emptyInt = new List<int>();
    private static readonly IntListValueEventArgs emptyEvnArgs = new IntListValueEventArgs(emptyInt);
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OnValuesFunction", true);

    /// <summary>
    /// Starts as the shared empty list and returns to it whenever the source is not configured.
    /// </summary>
    private List<int> inputList = emptyInt;
    private bool isCreated;
    private bool isEnabled;
    private readonly ReadonlyLedAssignerFunction ledOn;
    private readonly object lockObject = new object();
    private readonly AssignerRegularity pathNumMapRegularity;
    #endregion
    #region Constructor
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="name">Friendly name for instances of this class.</param>
    /// <param name="regularity">Regularity of this function.</param>
    /// <param name="regular">Regular of this function</param>
    /// <param name="index">Index of this function.</param>
    /// <param name="idLed">Identifier of the LED.</param>
    /// <param name="function">Name of the function that supplies the values.</param>
    /// <param name="pathNumMapRegularity">Regularity for Path Num Map.</param>
    public ImageToken(string name, AssignerRegularity regularity, int regular, int index, string idLed, string function, AssignerRegularity pathNumMapRegularity)
      :base( name
           , regularity
           , regular
           , index
           , DisplayAs.DisplayAsIntList
           , emptyEvnArgs
           , InputValidity.InputValid
           , OutputValidity.OutputValid
           )
    {
      // The companion LED shows whether any mapped value remains; it starts off to match isEnabled
      // being false.
      ledOn = new ReadonlyLedAssignerFunction(name + ".Led)", regularity, regular, index, LedStatus.Off);
      this.pathNumMapRegularity = pathNumMapRegularity;
      // Subscribes before the helper is assigned so no map change between the two is lost.
      PathNumMapViewer.TheViewer.MapChanged += UncheckProcess;

      var helperCtrl = new EventAssignerControl("OnValuesHelperCtl_" + function, regularity, regular, index);
      helperCtrl.PrepareChanged += FindPartition;
      helperCtrl.DisplayChanged += AttachMemory;
      Assigner.TheAssigner.AssignByName(helperCtrl, function, regularity, regular, 0, AssignerFunctionLocation.Here);
    }
    #endregion
    public ReadonlyLedAssignerFunction DisableMenu { get { return ledOn; } }

    #region Private methods
    private void AllocateMenuItem()
    {
    }
    /// <summary>
    /// Maps each input through the path number map, drops unmapped -1 results, then sorts and
    /// removes duplicates, e.g. inputs {5,2,9} mapping to {3,-1,3} send [3]. The lock covers
    /// reading inputList.
    /// </summary>
    private void CopyTeltanex()
    {
      List<int> pathNumMapValues;
      lock (lockObject)
      {
        var mappedValues
          = inputList
            .Select(MapValue)
            .Where(FilterValues);
        // Order by ascending number and remove any duplicates.
        pathNumMapValues = new SortedSet<int>(mappedValues).ToList();
      }
      SendToDisplays(new IntListValueEventArgs(pathNumMapValues));
      // The LED is sent only when the result turns from empty to non-empty or back, not on every
      // update.
      var isEnabled = pathNumMapValues.Any();
      if (isEnabled != this.isEnabled)
      {
        this.isEnabled = isEnabled;
        ledOn.SendToDisplays(isEnabled ? ledOnEventArgs : ledOffEventArgs);
      }
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// Handle the Map changed event.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments</param>
    private void UncheckProcess(object sender, AssignerRegularityEventArgs e)
    {
      // Map changes for other regularities are ignored.
      if (e.Regularity == pathNumMapRegularity)
      {
        CopyTeltanex();
      }
    }
    private void FindPartition(object sender, PrepareEventArgs e)
    {
      SetOutputValidity(e.OutputValid);
      ledOn.SetOutputValidity(e.OutputValid);
      // Values are accepted only while the source reports OutputValid; otherwise the stored input is
      // cleared so a later remap shows nothing.
      isCreated = (e.OutputValid == OutputValidity.OutputValid);
      if (!isCreated)
      {
        inputList = emptyInt;
      }
    }
    private void AttachMemory(object sender, ValueEventArgs e)
    {
      //Check that this function is configured.
      if (isCreated)
      {
        var intListEvent = e as IntListValueEventArgs;
        if (intListEvent == null)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "OnValuesFunction received unsupported input {0}", e);
          return;
        }
        // A copy of the incoming list is kept and re-read on every map change.
        inputList = intListEvent.IntListValue.ToList();
        CopyTeltanex();
      }
    }
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input(ValueEventArgs e)
    {
      // Function does not receive input.
    }
    private int MapValue(int i)
    {
      return PathNumMapViewer.TheViewer.GetDisplayNumber(pathNumMapRegularity, i);
    }
    private static bool FilterValues(int i)
    {
      return i != -1;
    }
    #endregion
  }
}
