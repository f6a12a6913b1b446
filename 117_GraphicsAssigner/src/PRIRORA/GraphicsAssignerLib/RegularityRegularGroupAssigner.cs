/*
 * Assigns one control group to a function group named by a selected regularity and regular, with
 * an optional fixed regular. The constructor looks up the control group and binds an automatic
 * control; its display changes update protected selection fields and call the virtual
 * ApplyRegularityRegular. FormatSelection copies those fields into a lock-guarded snapshot and
 * signals an auto-reset event. The assign thread copies the snapshot, builds the function group
 * id, and assigns that group or no functions. Derived classes can pass false to defer the thread
 * start until they call StartAssignmentThread, and can hook PrepareChanged and
 * ApplyRegularityRegular.
 */
using System;
using PRIRORA.Severity;
using System.Threading;
using System.Diagnostics;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
  public class RegularityRegularGroupAssigner
  {
    private const int ControlGroupIndex  = 0;
    private const int FunctionGroupIndex = 0;

    private static readonly SeverityTraceSource m_traceSource = new SeverityTraceSource("RegularityRegularGroupAssigner");

    private readonly   ControlGroup             m_controlGroup;
    private readonly   string                   m_functionGroupName;
    private readonly   FunctionGroupId          m_blankFunctionGroupId;
    private readonly   object                   m_valueObject = new object();
    /// <summary>
    /// Protected so subclasses can send selections through the same control that reports them.
    /// </summary>
    protected readonly AutoEventAssignerControl m_selectedRegularityRegularControl;
    private readonly   AutoResetEvent           m_assignResetEvent = new AutoResetEvent(false);
    /// <summary>
    /// Written by the display handler before ApplyRegularityRegular runs, so overrides can read the
    /// new value; m_selectedPathRegular holds the paired regular.
    /// </summary>
    protected AssignerRegularity m_selectedPathRegularity;

    public RegularityRegularGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                          int controlGroupRegular, string functionGroupName,
                                          FunctionId selectedRegularityRegularFunctionId,
                                          FunctionGroupId blankFunctionGroupId = null, int? forceFunctionGroupRegular = null,
                                          bool startAssignmentThread = true)
    {
      m_functionGroupName    = functionGroupName;
      m_blankFunctionGroupId = blankFunctionGroupId;
      // When this has a value it replaces the selected regular, while the regularity still follows
      // the selection.
      m_forceFunctionGroupRegular = forceFunctionGroupRegular;
      ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, controlGroupRegular,
                                                         ControlGroupIndex);
      m_controlGroup = GroupManager.Instance.FindControlGroup(controlGroupId);
      // A missing control group throws before the control is bound or any thread is started.
      if (m_controlGroup == null)
      {
        m_traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
        throw new ArgumentException($"RegularityRegularGroupAssigner: Cannot find control group {controlGroupId}");
      }
      m_selectedRegularityRegularControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
      m_selectedRegularityRegularControl.PrepareChanged +=
        m_selectedRegularityRegularControl_PrepareChanged;
      m_selectedRegularityRegularControl.DisplayChanged +=
        m_selectedRegularityRegularControl_DisplayChanged;

      Assigner.TheAssigner.AssignById(m_selectedRegularityRegularControl, selectedRegularityRegularFunctionId);

      // Passing false lets a derived constructor set its own fields before the thread starts and
      // the first selection is sent.
      if (startAssignmentThread)
        StartAssignmentThread();
    }

    public void StartAssignmentThread()
    {
      // Exchange returns the previous flag value, so only the first call starts a thread, even
      // under concurrent calls; any later call is traced as an error.
      if (Interlocked.Exchange(ref m_threadStarted, 1) == 1)
      {
        m_traceSource.TraceEvent(TraceEventType.Error, 0, "StartAssignmentThread() called but assignment thread already started");
      }
      else
      {
        Thread assignerThread = new Thread(AssignGroupThreadMethod)
        {
          IsBackground = true,
          Name = string.Format("SelectedPathGroupAssigner {0} Assign Thread", m_controlGroup?.Id.Name)
        };
        ThreadManager.Add(assignerThread);
        assignerThread.Start();

        // Send initial assign value
        FormatSelection();
      }
    }

    /// <summary>
    /// Empty hook called for prepare changes.
    /// </summary>
    protected virtual void m_selectedRegularityRegularControl_PrepareChanged(object sender, PrepareEventArgs e)
    {
    }

    private readonly int? m_forceFunctionGroupRegular;
    protected int m_selectedPathRegular = -1;
    /// <summary>
    /// Set to 1 by the first StartAssignmentThread call.
    /// </summary>
    private int m_threadStarted;

    /// <summary>
    /// Default action for a new selection; the base version only queues an assignment.
    /// </summary>
    protected virtual void ApplyRegularityRegular()
    {
      FormatSelection();
    }

    private void m_selectedRegularityRegularControl_DisplayChanged(object sender, ValueEventArgs e)
    {
      RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
      if (regularityRegularValueEventArgs != null)
      {
        // Only a change triggers work, so an event equal to the stored values, including the
        // initial ones, does nothing.
        if ((regularityRegularValueEventArgs.Regularity != m_selectedPathRegularity) ||
            (regularityRegularValueEventArgs.Regular != m_selectedPathRegular))
        {
          m_selectedPathRegularity = regularityRegularValueEventArgs.Regularity;
          m_selectedPathRegular = regularityRegularValueEventArgs.Regular;
          ApplyRegularityRegular();
        }
      }
    }

    private struct SelectionInfo
    {
      private AssignerRegularity m_selectedPathRegularity;
      private int m_selectedPathRegular;

      public AssignerRegularity SelectedPathRegularity
      {
        get { return m_selectedPathRegularity; }
        set { m_selectedPathRegularity = value; }
      }

      public int SelectedPathRegular
      {
        get { return m_selectedPathRegular; }
        set { m_selectedPathRegular = value; }
      }

      public void Copy(SelectionInfo info)
      {
        SelectedPathRegularity = info.SelectedPathRegularity;
        SelectedPathRegular = info.SelectedPathRegular;
      }
    }

    private SelectionInfo m_selection;

    /// <summary>
    /// Snapshots the selection under the lock, then signals the thread outside it; several calls
    /// before the thread wakes produce one pass with the latest values.
    /// </summary>
    private void FormatSelection()
    {
      lock (m_valueObject)
      {
        m_selection.SelectedPathRegularity = m_selectedPathRegularity;
        m_selection.SelectedPathRegular = m_selectedPathRegular;
      }
      m_assignResetEvent.Set();
    }

    private void AssignGroupThreadMethod()
    {
      ThreadManager.Add();
      SelectionInfo selection = new SelectionInfo();
      // Runs for the life of the process; each wake handles only the newest snapshot.
      while (m_assignResetEvent.WaitOne())
      {
        try
        {
          lock (m_valueObject)
          {
            selection.Copy(m_selection);
          }

          FunctionGroupId functionGroupId;
          // A NotSet regularity selects the blank id, which may be null.
          if (selection.SelectedPathRegularity != AssignerRegularity.NotSet)
          {
            // Example: forced regular 3 with a selection of regular 7 builds an id with the
            // selected regularity and regular 3.
            int selectedPathRegular = m_forceFunctionGroupRegular.HasValue
              ? m_forceFunctionGroupRegular.GetValueOrDefault()
              : selection.SelectedPathRegular;
            functionGroupId = new FunctionGroupId(m_functionGroupName,
              selection.SelectedPathRegularity, selectedPathRegular, FunctionGroupIndex);
          }
          else
          {
            functionGroupId = m_blankFunctionGroupId;
          }
          if (functionGroupId != null)
          {
            // Find the FunctionGroup in the GroupManager by constructing a suitable FunctionGroupId
            FunctionGroup functionGroup = GroupManager.Instance.FindFunctionGroup(functionGroupId);
            if (functionGroup != null)
            {
              GroupManager.Instance.Assign(m_controlGroup, functionGroup);
            }
            else
            {
              // A missing function group is traced and the control group is cleared rather than
              // left on its old functions.
              m_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
              GroupManager.Instance.AssignNoFunctions(m_controlGroup);
            }
          }
          else
          {
            GroupManager.Instance.AssignNoFunctions(m_controlGroup);
          }
        }
        catch (Exception e)
        {
          // An exception is traced and the loop waits for the next signal.
          m_traceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
        }
      }
    }
  }
}
