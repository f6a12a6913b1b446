/*
 * Keeps a fixed row of control groups assigned to one page of function groups, where the page is
 * chosen by a selected regularity and regular. The constructor looks up one control group per
 * regular from min to max, starts a background assign thread and binds an automatic control to a
 * network function. That control's display changes store the selection under a lock and signal an
 * auto-reset event. The thread wakes on that event, copies the newest selection, and gives each
 * control group the function group at its own offset on the same page, or no functions. Several
 * signals before the thread wakes collapse into one pass over the latest selection.
 */
using System;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
  public class PagedGroupAssigner
  {
    /// <summary>
    /// Snapshot shared between the event handler and the assign thread; both fields are written and
    /// copied under m_valueObject, so the thread never reads a regularity from one selection with a
    /// regular from another.
    /// </summary>
    private struct SelectionInfo
    {
      public AssignerRegularity Regularity;
      public int                Regular;

      public void Copy(SelectionInfo info)
      {
        Regularity = info.Regularity;
        Regular    = info.Regular;
      }
    }

    private const int ControlGroupIndex  = 0;
    private const int FunctionGroupIndex = 0;

    private static readonly SeverityTraceSource m_traceSource = new SeverityTraceSource("PagedGroupAssigner");

    private readonly List<ControlGroup>       m_controlGroups;
    private readonly int                      m_numControlsInGroup;
    private readonly string                   m_functionGroupName;
    private readonly FunctionGroupId          m_blankFunctionGroupId;
    /// <summary>
    /// Written by UpdateSelection and copied by the assign thread, in both cases under
    /// m_valueObject.
    /// </summary>
    private SelectionInfo                     m_selection;
    /// <summary>
    /// Last values taken from a display event, kept to filter repeated events; m_selectedRegular
    /// starts at -1.
    /// </summary>
    private AssignerRegularity                m_selectedRegularity;
    private readonly AutoEventAssignerControl m_selectedRegularityRegularControl;
    private readonly AssignerRegularity       m_defaultFunctionGroupRegularity;
    private readonly object                   m_valueObject = new object();
    private readonly AutoResetEvent           m_assignResetEvent = new AutoResetEvent(false);
    private int                               m_selectedRegular = -1;
    /// <summary>
    /// Forces the first display event to be applied even when it matches the initial field values.
    /// </summary>
    private bool                              m_firstUpdate = true;

    public PagedGroupAssigner(string                   controlGroupName,
                              AssignerRegularity       controlGroupRegularity,
                              int                      controlGroupMinRegular,
                              int                      controlGroupMaxRegular,
                              string                   functionGroupName,
                              NetworkFunctionId        selectedRegularityRegularFunctionId,
                              AssignerRegularity       defaultFunctionGroupRegularity = AssignerRegularity.NotSet,
                              FunctionGroupId          blankFunctionGroupId = null)
    {
      m_defaultFunctionGroupRegularity = defaultFunctionGroupRegularity;
      m_blankFunctionGroupId           = blankFunctionGroupId;
      // Capacity is the count of regulars from min to max inclusive, e.g. min 1 and max 4 give 4;
      // a max more than one below min gives a negative capacity and List throws
      // ArgumentOutOfRangeException.
      m_controlGroups = new List<ControlGroup>(1 + controlGroupMaxRegular - controlGroupMinRegular);
      for (int i = controlGroupMinRegular; i <= controlGroupMaxRegular; ++i)
      {
        ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, i, ControlGroupIndex);
        ControlGroup   controlGroup   = GroupManager.Instance.FindControlGroup(controlGroupId);
        // A missing control group aborts construction after tracing, before the thread exists or
        // the control is bound.
        if (controlGroup == null)
        {
          m_traceSource.TraceEvent(TraceEventType.Error, 0, "PagedGroupAssigner: Cannot find control group {0}", controlGroupId);
          throw new ArgumentException($"PagedGroupAssigner: Cannot find control group {controlGroupId}");
        }
        m_controlGroups.Add(controlGroup);
      }
      // This count is the page size used by GetSelectedFunctionGroupId.
      m_numControlsInGroup = m_controlGroups.Count;
      m_functionGroupName  = functionGroupName;

      // The thread starts before the control is bound; a selection that arrives before it first
      // waits leaves the auto-reset event signalled, so that selection is still picked up.
      Thread assignerThread = new Thread(AssignGroupThreadMethod)
                              {
                                IsBackground = true,
                                Name         = string.Format("SelectedPathGroupAssigner {0} Assign Thread", controlGroupName)
                              };
      ThreadManager.Add(assignerThread);
      assignerThread.Start();

      m_selectedRegularityRegularControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
      m_selectedRegularityRegularControl.DisplayChanged +=
        new EventHandler<ValueEventArgs>(m_selectedRegularityRegularControl_DisplayChanged);

      // Binding the control to the function id is what makes DisplayChanged deliver selections to
      // this object.
      Assigner.TheAssigner.AssignById(m_selectedRegularityRegularControl, selectedRegularityRegularFunctionId);
    }

    private void m_selectedRegularityRegularControl_DisplayChanged(object sender, ValueEventArgs e)
    {
      // Event arguments of any other type are ignored.
      RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
      if (regularityRegularValueEventArgs != null)
      {
        if ((regularityRegularValueEventArgs.Regularity != m_selectedRegularity) ||
            (regularityRegularValueEventArgs.Regular    != m_selectedRegular) ||
            m_firstUpdate)
        {
          m_selectedRegularity = regularityRegularValueEventArgs.Regularity;
          m_selectedRegular    = regularityRegularValueEventArgs.Regular;
          m_firstUpdate        = false;
          // Only a changed regularity or regular, or the first event, queues a new assignment
          // pass.
          UpdateSelection();
        }
      }
    }

    private void UpdateSelection()
    {
      lock (m_valueObject)
      {
        m_selection.Regularity = m_selectedRegularity;
        m_selection.Regular    = m_selectedRegular;
      }
      // Set after the lock is released; repeated Sets before the thread waits wake it once.
      m_assignResetEvent.Set();
    }

    /// <summary>
    /// Maps a selection and a control's position in the row to the function group shown on that
    /// control, or to the blank id, which may be null.
    /// </summary>
    private FunctionGroupId GetSelectedFunctionGroupId(AssignerRegularity regularity,
                                                       int               regular,
                                                       int               controlOffset)
    {
      FunctionGroupId functionGroupId;
      AssignerRegularity regularityToUse;
      int regularToUse;
      // With no selection, the default regularity is used at its minimum regular, which always
      // falls on the first page.
      if (regularity == AssignerRegularity.NotSet)
      {
        regularityToUse = m_defaultFunctionGroupRegularity;
        regularToUse = AssignerRegularityHelper.Min(regularityToUse);
      }
      else
      {
        regularityToUse = regularity;
        regularToUse = regular;
      }
      if (regularityToUse == AssignerRegularity.NotSet)
      {
        // Reached when both the selection and the default regularity are NotSet.
        functionGroupId = m_blankFunctionGroupId;
      }
      else
      {
        // Calculate regular taking into account the fact that a page may contain more controls
        // than are actually present in the control group.
        int numRegularsPerPage      = (regularToUse - AssignerRegularityHelper.Min(regularityToUse)) / m_numControlsInGroup; // Will truncate
        int groupRegularStart       = numRegularsPerPage * m_numControlsInGroup;
        int regularToUseForPage     = groupRegularStart + controlOffset;
        int regularInGroup          = regularToUseForPage + AssignerRegularityHelper.Min(regularityToUse);
        // On a partly filled last page, e.g. Max 6 in the example above, offsets 2 and 3 give 7
        // and 8 and receive the blank id.
        if (regularInGroup > AssignerRegularityHelper.Max(regularityToUse))
        {
          functionGroupId = m_blankFunctionGroupId;
        }
        else
        {
          functionGroupId = new FunctionGroupId(m_functionGroupName, regularityToUse,
                                                regularInGroup, FunctionGroupIndex);
        }
      }
      return functionGroupId;
    }

    private void AssignGroupThreadMethod()
    {
      ThreadManager.Add();
      SelectionInfo selection = new SelectionInfo();
      // WaitOne with no timeout always returns true, so this loop runs for the life of the
      // process; IsBackground keeps it from holding the process open.
      while (m_assignResetEvent.WaitOne())
      {
        try
        {
          lock (m_valueObject)
          {
            // The selection is copied under the lock and all lookups and assignments run outside
            // it, so the event handler is never held up by them.
            selection.Copy(m_selection);
          }
          for (int i = 0; i < m_controlGroups.Count; ++i)
          {
            ControlGroup controlGroup = m_controlGroups[i];
            FunctionGroup functionGroup = null;
            FunctionGroupId functionGroupId = GetSelectedFunctionGroupId(selection.Regularity, selection.Regular, i);
            // A null id here means the blank id was null.
            if (functionGroupId != null)
            {
              // Find the FunctionGroup in the GroupManager by constructing a suitable FunctionGroupId
              functionGroup = GroupManager.Instance.FindFunctionGroup(functionGroupId);
              if (functionGroup == null)
              {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
              }
            }
            if (functionGroup != null)
            {
              GroupManager.Instance.Assign(controlGroup, functionGroup);
            }
            else
            {
              // Used both when there is no id and when the lookup failed, so a control group never
              // keeps functions from an earlier selection.
              GroupManager.Instance.AssignNoFunctions(controlGroup);
            }
          }
        }
        catch (Exception e)
        {
          // An exception ends only the current pass; groups earlier in the row keep what was just
          // assigned, and the thread waits for the next signal.
          m_traceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
        }
      }
    }
  }
}
