/*
 * Drives tile hibernation from inactivity. A timer fires every 500 ms, increments a shared
 * inactivity count in TileInput, converts it to seconds and picks None, Partial or Full from the
 * 300 s and 1800 s thresholds. On a state change each subscribed IHibernates receives the byte
 * mapped to the new state. Disabling stops the timer and forces the state back to None, while
 * enabling resets the count and restarts the timer. m_stateLock guards the state and enable flag;
 * m_componentListLock guards the subscriber list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.TileHibernation;

namespace USBTiles
{
  class StubManagerBuilderType
  {
    private const int m_cycleTimeMs = 500;
    private const int m_partialTimeoutS = 300;
    private const int m_fullTimeoutS = 1800;

    private enum HibernationState
    {
      None,
      Partial,
      Full
    }

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TileHibernationManager", true);
    /// <summary>
    /// Every state has an entry, so the lookup in the single-component overload cannot miss.
    /// </summary>
    private static readonly Dictionary<HibernationState, byte> m_hibernationStateMap = new Dictionary<HibernationState, byte>
    {
      {HibernationState.None, 0xFF},
      {HibernationState.Partial, 0x19},
      {HibernationState.Full, 0x00},
    };

    private HibernationState m_HibernationState;
    private bool m_Enable;
    private readonly object m_stateLock = new object();

    private readonly Timer m_ActivityTimer;
    private readonly List<IHibernates> m_ApplicableComponents = new List<IHibernates>();
    private readonly object m_componentListLock = new object();

    public StubManagerBuilderType()
    {
      m_HibernationState = HibernationState.None;
      m_Enable = true;
      // Starts ticking at once, with the first callback after 500 ms, since m_Enable is already
      // true.
      m_ActivityTimer = new Timer(ActivityTimerCallback, null, m_cycleTimeMs, m_cycleTimeMs);
    }

    public void SubscribeForHibernation(IHibernates tile)
    {
      lock (m_componentListLock)
      {
        m_ApplicableComponents.Add(tile);
      }
    }

    public void ChangeActivityTimerState(bool enable)
    {
      lock (m_stateLock)
      {
        // Repeating the current setting returns early, so the count is not reset and the timer not
        // restarted.
        if (enable == m_Enable)
        {
          return;
        }
        m_Enable = enable;
        if (enable)
        {
          TileInput.ResetInactivityCount();
          m_ActivityTimer.Change(m_cycleTimeMs, m_cycleTimeMs);
        }
        else
        {
          // Stops the timer; a callback already waiting on the lock sees m_Enable false and
          // returns.
          m_ActivityTimer.Change(-1, -1);
          if (m_HibernationState != HibernationState.None)
          {
            m_HibernationState = HibernationState.None;
            SetCurrentHibernationValues();
          }
        }
      }
    }

    private void ActivityTimerCallback(object o)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ActivityTimerCallback");
        lock (m_stateLock)
        {
          if (!m_Enable)
          {
            return;
          }
          int inactivityCount = TileInput.IncremementInactivityCount();
          // Example: count 600 gives 600*500/1000 = 300 s, which is Partial; count 3600 gives 1800
          // s, which is Full.
          double timeSinceLastActivityS = inactivityCount*(double)m_cycleTimeMs/1000;

          var newHibernationState = timeSinceLastActivityS < m_partialTimeoutS ? HibernationState.None : timeSinceLastActivityS < m_fullTimeoutS ? HibernationState.Partial : HibernationState.Full;

          // Components are only updated on a transition, not on every tick.
          if (m_HibernationState != newHibernationState)
          {
            SeverityTraces.SystemEventTrace.TraceInformation("Setting hibernation state to {0}", newHibernationState);
            m_HibernationState = newHibernationState;
            SetCurrentHibernationValues();
          }
        }
      }
      catch (Exception ex)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in ActivityTimerCallback: {0}", ex);
        // When the process flag is set, the exception escapes on the timer thread; otherwise it is
        // only traced and the timer keeps running.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void SetCurrentHibernationValues()
    {
      IHibernates[] hibComponents;
      lock (m_componentListLock)
      {
        // Copying under the lock lets components be called without holding the list lock, so
        // SubscribeForHibernation is not blocked by those calls.
        hibComponents = m_ApplicableComponents.ToArray();
      }
      foreach (var hibComponent in hibComponents)
      {
        SetCurrentHibernationValues(hibComponent);
      }
    }

    /// <summary>
    /// Looks up the byte for the current state and passes it to one component.
    /// </summary>
    public void SetCurrentHibernationValues(IHibernates component)
    {
      component.SetHibernation(m_hibernationStateMap[m_HibernationState]);
    }
  }
}
