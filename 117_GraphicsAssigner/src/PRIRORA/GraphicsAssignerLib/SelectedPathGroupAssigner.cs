/*
 * Extends the single-group assigner with a layer of path elements and two LED switch functions
 * that step the selection to the previous or next usable element. The base is built without its
 * thread, so both switch functions exist before StartAssignmentThread runs. The constructor then
 * connects to the named layer, finds the selected element's index in it and sets the switches'
 * input validity. Each new selection, layer change or prepare change recomputes that index. The
 * switches are enabled only when the prepare input is valid and the selection is found in the
 * layer. A switch press walks the layer from the current index and sends the first usable element
 * through the inherited control.
 */
using PRIRORA.Severity;
using System.Diagnostics;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
  public class SelectedPathGroupAssigner : RegularityRegularGroupAssigner
  {
    private static readonly SeverityTraceSource m_traceSource = new SeverityTraceSource("SelectedPathGroupAssigner");

    private string m_layerName = null;
    private IAssignerLayer m_layer = null;
    /// <summary>
    /// Index of the current selection in the layer; -1 when there is no layer or the selection is
    /// not found.
    /// </summary>
    private int m_pathElementRoute = -1;
    private readonly EventTriggerSwitchAssignerFunction m_decrementSelectedPathFunction;
    private readonly EventTriggerSwitchAssignerFunction m_incrementSelectedPathFunction;
    /// <summary>
    /// Set from the prepare event's input validity.
    /// </summary>
    private bool m_pathElementSelected = false;

    public IAssignerLayer Layer
    {
      get { return m_layer; }
      private set { m_layer = value; }
    }

    public SelectedPathGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                     int controlGroupRegular, string functionGroupName, string layerName,
                                     NetworkFunctionId selectedPathFunctionId,
                                     FunctionGroupId blankFunctionGroupId = null,
                                     int? forceFunctionGroupRegular = null)
      : base(
        controlGroupName, controlGroupRegularity, controlGroupRegular, functionGroupName, selectedPathFunctionId,
        blankFunctionGroupId, forceFunctionGroupRegular, false)
    {
      // Inc passes +1 and Dec passes -1 to the same stepping method.
      m_incrementSelectedPathFunction = new LedEventTriggerSwitchAssignerFunction(
        controlGroupName + ".IncrementSelectedPath",
        AssignerRegularity.PerConsole,
        0,
        0,
        new[] {"Inc"},
        () => CallDecrementSelectedPathFunction(1),
        LedStatus.On,
        LedStatus.Off,
        LedColourType.Red);
      m_decrementSelectedPathFunction = new LedEventTriggerSwitchAssignerFunction(
        controlGroupName + ".DecrementSelectedPath",
        AssignerRegularity.PerConsole,
        0,
        0,
        new[] { "Dec" },
        () => CallDecrementSelectedPathFunction(-1),
        LedStatus.On,
        LedStatus.Off,
        LedColourType.Red);
      // The thread starts and sends its initial selection before the layer is connected; the index
      // and switch validity are then computed from the current selection.
      StartAssignmentThread();
      ConnectPath(layerName);
      FirePathChanged();
      HandlePathElementChanged();
    }

    private void ConnectPath(string name)
    {
      // A repeated name is a no-op; a failed lookup resets the name to null, so the same name is
      // tried again on the next call.
      if (m_layerName != name)
      {
        if (Layer != null)
          Layer.OnLayerChanged -= Layer_OnLayerChanged;

        Layer = LayerManager.Instance.GetLayer(name);
        if (Layer != null)
        {
          m_layerName = name;
          Layer.OnLayerChanged += Layer_OnLayerChanged;
        }
        else
        {
          m_layerName = null;
          m_traceSource.TraceEvent(TraceEventType.Error, 0, "SelectedPathGroupAssigner: Unknown layer {0}", name);
        }
      }
    }

    /// <summary>
    /// Index and count are ignored; any change in the layer recomputes the selection's index.
    /// </summary>
    private void Layer_OnLayerChanged(int index, int count)
    {
      HandlePathChanged();
    }

    protected override void m_selectedRegularityRegularControl_PrepareChanged(object sender, PrepareEventArgs e)
    {
      base.m_selectedRegularityRegularControl_PrepareChanged(sender, e);
      m_pathElementSelected = e.InputValid == InputValidity.InputValid;
      HandlePathElementChanged();
    }

    protected override void ApplyRegularityRegular()
    {
      // The base queues the assignment first, then the layer index and switch validity follow the
      // new selection.
      base.ApplyRegularityRegular();
      FirePathChanged();
      HandlePathElementChanged();
    }

    private void FirePathChanged()
    {
      if (Layer != null)
      {
        // Gives -1 when there is no layer, which disables both switches.
        m_pathElementRoute = Layer.IndexOfRegular(0, m_selectedPathRegular, m_selectedPathRegularity);
      }
      else
      {
        m_pathElementRoute = -1;
      }
    }

    private void HandlePathElementChanged()
    {
      // Overrides can run from the base constructor before these readonly fields are assigned, so
      // the null check keeps them from being used then.
      if ((m_incrementSelectedPathFunction != null) && (m_decrementSelectedPathFunction != null))
      {
        InputValidity inputValid = m_pathElementSelected && m_pathElementRoute >= 0
          ? InputValidity.InputValid
          : InputValidity.InputInvalid;
        m_incrementSelectedPathFunction.SetInputValidity(inputValid, true);
        m_decrementSelectedPathFunction.SetInputValidity(inputValid, true);
      }
    }

    private void HandlePathChanged()
    {
      FirePathChanged();
      HandlePathElementChanged();
    }

    /// <summary>
    /// Walks in the direction of step, skipping entries that cannot be read or are NotSet, and
    /// sends the first usable one. Example: index 3 and step +1, with entry 4 NotSet and entry 5
    /// usable, sends entry 5. Nothing is sent if the edge of the layer is reached first.
    /// </summary>
    private void CallDecrementSelectedPathFunction(int step)
    {
      if (Layer != null)
      {
        if (step != 0)
        {
          int numRegulars = Layer.GetNumberOfRegulars();
          int newPath = m_pathElementRoute + step;
          // The bounds keep newPath inside the layer; with index -1 and step +1 the walk starts at
          // entry 0.
          while (newPath >= 0 && newPath < numRegulars)
          {
            int elementRegular;
            AssignerRegularity elementRegularity;
            if (Layer.GetRegular(newPath, out elementRegular, out elementRegularity) &&
              (elementRegularity != AssignerRegularity.NotSet))
            {
              DecrementSelectedPath(elementRegularity, elementRegular);
              break;
            }
            if (step > 0)
              ++newPath;
            else
              --newPath;
          }
        }
      }
    }

    private void DecrementSelectedPath(AssignerRegularity selectedPathRegularity, int selectedPathRegular)
    {
      // The new selection goes out through the control shared with the base class.
      m_selectedRegularityRegularControl.Send(
        new RegularityRegularValueEventArgs(selectedPathRegularity, selectedPathRegular));
    }
  }
}
