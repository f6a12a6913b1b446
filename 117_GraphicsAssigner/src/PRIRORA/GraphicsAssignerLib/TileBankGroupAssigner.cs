/*
 * Assigns a bay's block of twelve consecutive control groups to a window of twelve consecutive
 * entries in a path-locked layer. In test mode each group instead gets a test function group with
 * the same regularity and regular. An automatic control bound to the bay's AssignBankToTile
 * function delivers the requested layer name and start index. Outside test mode these are applied
 * at once; in test mode they are only recorded and applied when test mode ends. Each change
 * snapshots layer, index, function group name and mode under m_updateInfoLock and signals an
 * auto-reset event. That event wakes the bank thread, which assigns all twelve groups from the
 * snapshot, and layer and bank change events follow the queued assignment.
 */
using System;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
  public class TileBankGroupAssigner : BankGroupAssigner
  {
    private static readonly SeverityTraceSource m_traceSource = new SeverityTraceSource("TileBankGroupAssigner");

    private readonly string m_controlGroupName;
    private readonly AssignerRegularity m_controlGroupRegularity;
    private readonly int m_firstRegular;
    private readonly int m_lastRegular;
    /// <summary>
    /// Latest request from the control, kept separately so requests received in test mode can be
    /// applied on leaving it.
    /// </summary>
    private int m_requestedLayerIndex;
    private string m_requestedLayerName;
    private bool m_inTestMode;
    private readonly string m_testModeFunctionGroupName;
    private const int ControlGroupIndex = 0;
    private readonly bool m_spillable;
    private readonly GraphicsAssigner.GroupAssignerSpillHelper m_layerNotifier;
    protected readonly object m_updateInfoLock = new object();
    protected readonly AutoResetEvent m_doAssignBankResetEvent = new AutoResetEvent(false);
    protected readonly string m_nonTestModeFunctionGroupName;
    /// <summary>
    /// Written by SetUpdateInfo and copied by the bank thread, in both cases under
    /// m_updateInfoLock.
    /// </summary>
    protected UpdateInfo m_updateInfo;
    protected const int FunctionGroupIndex = 0;
    /// <summary>
    /// Everything the bank thread needs for one pass, copied as one unit so layer, index and mode
    /// always come from the same update.
    /// </summary>
    protected struct UpdateInfo
    {
      public IAssignerLayer m_layer;
      public int m_layerIndex;
      public string m_functionGroupName;
      public bool m_inTestMode;

      public void Copy(UpdateInfo info)
      {
        m_layer             = info.m_layer;
        m_layerIndex        = info.m_layerIndex;
        m_functionGroupName = info.m_functionGroupName;
        m_inTestMode        = info.m_inTestMode;
      }
    }

    public TileBankGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                 string functionGroupName,
                                 int tileBayNumber,
                                 int tileId, string testModeFunctionGroupName, bool spillable = false)
    {
      m_controlGroupName = controlGroupName;
      m_controlGroupRegularity = controlGroupRegularity;
      // Example: bay 1 gives regulars 1 to 12, bay 2 gives 13 to 24.
      m_firstRegular = ((tileBayNumber - 1) * 12) + 1;
      m_lastRegular = m_firstRegular + 12 - 1;
      m_nonTestModeFunctionGroupName = functionGroupName;
      // Requests start equal to the current layer name and index held by the base class.
      m_requestedLayerName = m_layerName;
      m_requestedLayerIndex = m_layerIndex;
      m_testModeFunctionGroupName = testModeFunctionGroupName;
      m_inTestMode = false;
      m_spillable = spillable;

      // The thread starts before the control is bound, so the first request is picked up even if
      // it arrives immediately.
      Thread assignerThread = new Thread(AssignBankThreadMethod)
      {
        IsBackground = true,
        Name = string.Format("TileBankGroupAssigner {0} {1} Assign Bank Thread", controlGroupName, tileBayNumber)
      };
      ThreadManager.Add(assignerThread);
      assignerThread.Start();

      if (m_spillable)
      {
        // The notifier exists only for spillable banks and receives every layer that SetLayer
        // installs.
        m_layerNotifier = new GraphicsAssigner.GroupAssignerSpillHelper(tileId);
      }

      AutoEventAssignerControl selectedLayerPositionControl = new
        AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.PerAutomatic, 0, 0);
      selectedLayerPositionControl.DisplayChanged += selectedLayerPositionControl_DisplayChanged;

      Assigner.TheAssigner.AssignByName(selectedLayerPositionControl, "AssignBankToTile", AssignerRegularity.PerBay, tileBayNumber, 0, AssignerFunctionLocation.Unknown);
    }

    /// <summary>
    /// Entering test mode queues a pass with the test flag set and leaves the layer untouched.
    /// Leaving it applies any recorded requests, then always queues a pass so the test assignments
    /// are replaced.
    /// </summary>
    public void SetTestMode(bool inTestMode)
    {
      if (m_inTestMode != inTestMode)
      {
        m_inTestMode = inTestMode;
        if (m_inTestMode)
        {
          AssignBank();
        }
        else
        {
          bool layerChanged = SetLayer(m_requestedLayerName);
          bool layerIndexChanged = (m_requestedLayerIndex != m_layerIndex);
          m_layerIndex = m_requestedLayerIndex;
          AssignBank();
          if (layerChanged)
            FireLayerChangedEvent(0, -1);
          if (layerIndexChanged)
            FireBankChangedEvent(m_requestedLayerIndex);
        }
      }
    }

    private void selectedLayerPositionControl_DisplayChanged(object sender, ValueEventArgs e)
    {
      LayerPositionValueEventArgs layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
      if (layerPositionValueEventArgs != null)
      {
        // Requests are recorded even in test mode so SetTestMode(false) can apply them later.
        m_requestedLayerName = layerPositionValueEventArgs.LayerName;
        m_requestedLayerIndex = layerPositionValueEventArgs.LayerIndex;
        if (!m_inTestMode)
        {
          bool layerNameChanged = SetLayer(m_requestedLayerName);
          bool layerIndexChanged = false;
          if (m_layerIndex != m_requestedLayerIndex)
          {
            layerIndexChanged = true;
            m_layerIndex = m_requestedLayerIndex;
          }
          // The assignment is queued before any events are raised.
          if (layerNameChanged || layerIndexChanged)
            AssignBank();
          if (layerNameChanged)
            FireLayerChangedEvent(0, -1);
          if (layerIndexChanged)
            FireBankChangedEvent(m_requestedLayerIndex);
        }
      }
    }

    private void layer_OnLayerChanged(int index, int count)
    {
      if (!m_inTestMode)
      {
        // Reassigns only when the change may overlap the window; e.g. with index 5, a change at
        // index 10 with count 3 fails the count test and is skipped, while count -1 always passes.
        if ((index <= (m_layerIndex + 12)) && ((count == -1) || (count >= m_layerIndex)))
        {
          AssignBank();
        }
        // The change is passed on whether or not the window was reassigned.
        FireLayerChangedEvent(index, count);
      }
    }

    /// <summary>
    /// Returns true whenever the name differs, including when the new layer cannot be found.
    /// </summary>
    private bool SetLayer(string name)
    {
      if (m_layerName != name)
      {
        if (m_layer != null)
        {
          m_layer.OnLayerChanged -= layer_OnLayerChanged;
          (m_layer as IDisposable)?.Dispose();
        }

        m_layer = PathLockLayerManager.Instance.GetPathLockedLayer(name);
        if (m_layer != null)
        {
          if(m_spillable)
          {
            // The wrapper replaces the path-locked layer, so subscription, assignment and the
            // notifier all use the wrapped layer.
            m_layer = new SpillingLayer(m_layer);
          }
          m_layerName = name;
          m_layer.OnLayerChanged += layer_OnLayerChanged;
        }
        else
        {
          // With no layer the bank thread assigns no functions; resetting the name lets the same
          // name be tried again.
          m_layerName = null;
          m_traceSource.TraceEvent(TraceEventType.Error, 0, "TileBankGroupAssigner - unknown layer {0}", name);
        }

        if (m_layerNotifier != null)
        {
          m_layerNotifier.SetLayer(m_layer, m_layerName);
        }

        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Always records the non-test function group name; in test mode the thread uses the test name
    /// directly.
    /// </summary>
    protected virtual void SetUpdateInfo()
    {
      lock (m_updateInfoLock)
      {
        m_updateInfo.m_layer             = m_layer;
        m_updateInfo.m_layerIndex        = m_layerIndex;
        m_updateInfo.m_functionGroupName = m_nonTestModeFunctionGroupName;
        m_updateInfo.m_inTestMode        = m_inTestMode;
      }
    }

    protected void AssignBank()
    {
      SetUpdateInfo();
      m_doAssignBankResetEvent.Set();
    }

    private void AssignBankThreadMethod()
    {
      ThreadManager.Add();
      UpdateInfo info = new UpdateInfo();
      while (m_doAssignBankResetEvent.WaitOne())
      {
        try
        {
          lock (m_updateInfoLock)
          {
            info.Copy(m_updateInfo);
          }
          int layerIndex = info.m_layerIndex;
          // Example: start index 5 on bay 2 maps control regulars 13 to 24 to layer entries 5 to
          // 16.
          for (int regular = m_firstRegular; regular <= m_lastRegular; ++regular)
          {
            ControlGroupId controlGroupId = new ControlGroupId(m_controlGroupName, m_controlGroupRegularity,
                                                               regular, ControlGroupIndex);
            FunctionGroupId functionGroupId;
            if (info.m_inTestMode)
            {
              // In test mode the layer is ignored and the id mirrors the control group's own
              // regularity, regular and index.
              functionGroupId = new FunctionGroupId(m_testModeFunctionGroupName, controlGroupId.Regularity,
                                                    controlGroupId.Regular, controlGroupId.Index);
            }
            else
            {
              int functionRegular;
              AssignerRegularity functionRegularity;
              // No layer, an unreadable entry or a NotSet entry leaves that control group with no
              // functions.
              if ((info.m_layer != null) && info.m_layer.GetRegular(layerIndex, out functionRegular, out functionRegularity) &&
                  (functionRegularity != AssignerRegularity.NotSet))
              {
                functionGroupId = new FunctionGroupId(info.m_functionGroupName, functionRegularity,
                                                      functionRegular, FunctionGroupIndex);
              }
              else
              {
                functionGroupId = null;
              }
            }
            if (functionGroupId != null)
              GroupManager.Instance.Assign(controlGroupId, functionGroupId);
            else
              GroupManager.Instance.AssignNoFunctions(controlGroupId);
            // Advances for every control group, including cleared ones, so each group stays at its
            // fixed position in the window.
            ++layerIndex;
          }
        }
        catch (Exception e)
        {
          // An exception ends only the current pass; groups before the failure keep their new
          // assignment.
          m_traceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
        }
      }
    }
  }
}
