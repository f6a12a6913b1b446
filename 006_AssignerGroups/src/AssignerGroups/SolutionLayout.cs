/*
 * Builds a function whose LED and validity come from a set of helper controls, one per helper id,
 * each registered with the Assigner as a derived control. Helpers feed results back into the
 * parent. A helper's Prepare stores its data and re-runs ListConfig. A helper's Display stores its
 * LED value and re-runs the abstract FormatXmlFile, which subclasses use to set the parent's LED.
 * The constructor calls both once after creating the helpers, so a subclass's FormatXmlFile runs
 * before that subclass's constructor body.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
  public abstract class SolutionLayout : AssignerFunction {
    protected static readonly SeverityTraceSource _logger =
      new SeverityTraceSource("LogicalOperatorSelectionFunction", true);

    protected static readonly LedValueEventArgs _ledOn = new LedValueEventArgs(LedStatus.On);
    protected static readonly LedValueEventArgs _ledOff = new LedValueEventArgs(LedStatus.Off);

    /// <summary>
    /// Holds one helper per entry of helperIds, in the same order.
    /// </summary>
    protected readonly DeploymentCollection[] _helpers;
    /// <summary>
    /// Gates ListConfig and subclass display updates; it is set true in the constructor before
    /// their first calls.
    /// </summary>
    protected bool _updateDisplay;

    /// <summary>
    /// Runs at construction and whenever a helper receives a valid LED value, to set the parent's
    /// display from the helpers' DisplayData.
    /// </summary>
    protected abstract void FormatXmlFile();

    #region Construction

    protected SolutionLayout(string idName,
                            AssignerRegularity regularity, int regular, int index,
                            string[] legends,
                            NetworkFunctionId[] helperIds)
      : base(idName, regularity, regular, index,
            DisplayAs.LedAndSwitch,
            _ledOff,
            InputValidity.Optional, OutputValidity.None,
            DisplayUnits.Ids) {
      AddLegends(legends);

      int numHelpers = helperIds.Count();

      _helpers = new DeploymentCollection[numHelpers];
      for (int helperIndex = 0; helperIndex < numHelpers; ++helperIndex) {
        var helperId = helperIds[helperIndex];
        _helpers[helperIndex] = new DeploymentCollection(helperId, this);
        // Register with the Assigner.
        Assigner.TheAssigner.AssignById(_helpers[helperIndex].Id,
                                        AssignerControlLocation.Derived,
                                        helperId,
                                        helperId.Location);
      }

      _updateDisplay = true;
      ListConfig();
      FormatXmlFile();
    }
    #endregion //Construction

    protected void ListConfig() {
      if (_updateDisplay) {
        // All is true on an empty sequence, so with no helpers the function reports Required and
        // SetByInput. With helpers, any helper not yet prepared (null PrepareData) drops the
        // result to Optional and None.
        var inputValidityOK = _helpers.All(helper =>
         helper.PrepareData != null && helper.PrepareData.InputValid == InputValidity.Required);
        var outputValidityOK = _helpers.All(helper =>
          helper.PrepareData != null && helper.PrepareData.OutputValid == OutputValidity.SetByInput);
        SetInputValidity(inputValidityOK ? InputValidity.Required : InputValidity.Optional, true);
        SetOutputValidity(outputValidityOK ? OutputValidity.SetByInput : OutputValidity.None, true);
      }
    }
    #region Nested classes

    /// <summary>
    /// An AssignerControl to help with operation.
    /// </summary>
    protected class DeploymentCollection : AssignerControl {
      private readonly SolutionLayout _parent;
      private PrepareEventArgs _prepareData;
      private LedValueEventArgs _displayData;

      /// <summary>
      /// The control name joins the parent's name, regularity, regular and index with the helper
      /// function's name, while regularity, regular and index come from the helper's own function
      /// id.
      /// </summary>
      public DeploymentCollection(FunctionId functionId, SolutionLayout parent)
        : base(new ControlId(parent.Id.Name + parent.Id.Regularity + parent.Id.Regular + "." + parent.Id.Index + "." + functionId.Name + ".LogicalOperatorHelperControl",
                             functionId.Regularity,
                             functionId.Regular,
                             functionId.Index)) {
        _parent = parent;
      }

      public PrepareEventArgs PrepareData {
        get { return _prepareData; }
        private set { _prepareData = value; }
      }

      public LedValueEventArgs DisplayData {
        get { return _displayData; }
        private set { _displayData = value; }
      }

      public override void Prepare(PrepareEventArgs e) {
        PrepareData = e;
        _parent.ListConfig();
      }

      public override void Display(ValueEventArgs e) {
        // A non-LED value still overwrites DisplayData with null, so the helper then counts as
        // unlit, but the parent display is not refreshed until a later valid value arrives.
        DisplayData = e as LedValueEventArgs;
        if (DisplayData != null) {
          _parent.FormatXmlFile();
        } else {
          _logger.TraceEvent(TraceEventType.Error,
                             0,
                             "control {0} called with value of type {1}.", Id,
                             e == null ? "null" : e.GetType().ToString());
        }
      }

      /// <summary>
      /// Sends the switch event out through this helper control.
      /// </summary>
      public void CopyDockingPane(SwitchValueEventArgs e) {
        // Forward the click, if one was received, to the helper control.
        Send(e);
      }
    }
    #endregion //Nested classes
  }
}
