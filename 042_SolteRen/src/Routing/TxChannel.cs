/*
 * Wraps a native transmit-channel handle held in m_id. Each member that calls the native library
 * takes m_lock and checks the inherited Invalidated flag first, falling back to false, zero or
 * IntPtr.Zero. Name, DefaultName and Formats return cached fields without native calls.
 * RefreshName reloads the cached name and then raises NameChanged. Dispose zeroes the handle under
 * the same lock. Defining TRACE keeps the TraceSource.TraceEvent calls compiled in.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SolteRen.Routing;

namespace SolteRen.Routing
{
  /// <summary>
  /// Represents a transmit channel
  /// </summary>
  public abstract class TxChannel : Channel, IDisposable
  {
    private IntPtr m_id;
    private TraceSource m_traceSource;
    private ValueType m_formats = null;
    private String m_defaultName = null;
    private String m_name = null;
    /// <summary>
    /// This one lock guards m_id and the cached fields, so disposal cannot clear the handle while a
    /// native call is using it.
    /// </summary>
    private object m_lock = new object();

    #region Diagnostic Counters

    private uint m_markedChannelStaleCount = 0;
    private uint m_refreshPropertiesCount = 0;
    private uint m_foundStaleCount = 0;

    #endregion

    /// <summary>
    /// Clearing m_id under the lock makes a concurrent native call either finish first or see the
    /// cleared state.
    /// </summary>
    private void ProtectedDispose()
    {
      lock (m_lock)
      {
        m_id = IntPtr.Zero;
      }
    }

    public virtual String DefaultName
    {
      get
      {
        lock (m_lock)
        {
          // Avoid invoking into the DNA SDK
          return m_defaultName;
        }
      }
    }

    public override String Name
    {
      get
      {
        lock (m_lock)
        {
          // Avoid invoking into the DNA SDK
          return m_name;
        }
      }
    }

    public override ValueType Formats
    {
      get
      {
        lock (m_lock)
        {
          // Avoid invoking into the DNA SDK
          return m_formats;
        }
      }
    }

    public override unsafe bool MuteStatus
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        lock (m_lock)
        {
          if (Invalidated)
            return false;
          // Only a native result of exactly 1 counts as muted; any other value reads as false.
          return 1 == drdapi.Module1.dr_txchannel_is_muted(
              (drdapi.dr_txchannel*)m_id);
        }
      }
    }

    public unsafe bool IsEnabled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        lock (m_lock)
        {
          if (Invalidated)
            return false;
          return 1 == drdapi.Module1.dr_txchannel_is_enabled((drdapi.dr_txchannel*)m_id);
        }
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public Boolean HasName(String name)
    {
      lock (m_lock)
      {
        if (Invalidated)
          return false;
        // The name argument must not be null, because Equals is called on it. The comparison uses
        // the cached Name, not a fresh native read.
        return name.Equals(Name);
      }
    }

    public unsafe void RefreshName()
    {
      lock (m_lock)
      {
        // When the channel is invalidated, this logs an error and returns before NameChanged is
        // raised, so the cached name stays as it was.
        if (Invalidated)
        {
          m_traceSource.TraceEvent(TraceEventType.Error, 0,
              "{0} RefreshName: failed to get name handle (Invalidated).",
              DebugName);
          return;
        }
        m_name = new String(drdapi.Module1.dr_txchannel_get_name(
            (drdapi.dr_txchannel*)m_id));
      }
      // The handler is copied to a local and raised outside the lock. This avoids a race with an
      // unsubscribe between the null check and the call, and keeps handler code from running while
      // the lock is held.
      EventHandler localNameChanged = this.NameChanged;
      EventArgs emptyEventArgs = EventArgs.Empty;
      if (null != localNameChanged)
        localNameChanged(this, emptyEventArgs);
    }

    public unsafe IntPtr GetHostDeviceHandle()
    {
      lock (m_lock)
      {
        // Callers must treat IntPtr.Zero as meaning there is no device available.
        if (Invalidated)
          return IntPtr.Zero;

        drdapi.dr_device* deviceHandle =
            (drdapi.dr_device*)drdapi.Module1.dr_txchannel_get_device(
            (drdapi.dr_txchannel*)m_id);
        return (IntPtr)deviceHandle;
      }
    }

    public event EventHandler NameChanged;

    public UInt32 MarkedStaleCount { get { return m_markedChannelStaleCount; } }
    public UInt32 RefreshPropertiesCount { get { return m_refreshPropertiesCount; } }
    public UInt32 FoundStaleCount { get { return m_foundStaleCount; } }
    /// <summary>
    /// The counters are reset without taking m_lock, unlike MarkChannelAsStale, which increments
    /// under it.
    /// </summary>
    public void ResetDiagnosticCounts()
    {
      m_foundStaleCount = 0;
      m_refreshPropertiesCount = 0;
      m_markedChannelStaleCount = 0;
    }

    internal unsafe override void MarkChannelAsStale()
    {
      lock (m_lock)
      {
        if (Invalidated)
          return;
        // Only calls that reach the native library are counted, so calls made while invalidated
        // leave the count unchanged.
        m_markedChannelStaleCount += 1;
        drdapi.Module1.dr_txchannel_mark_stale((drdapi.dr_txchannel*)m_id);
      }
    }
    protected TraceSource TraceSource { get { return m_traceSource; } }

    /// <summary>
    /// This returns the raw handle with no lock and no Invalidated check, so it can be IntPtr.Zero
    /// after disposal.
    /// </summary>
    internal IntPtr GetId()
    {
      return m_id;
    }

    internal override unsafe ushort DanteId
    {
      get
      {
        lock (m_lock)
        {
          // Zero is returned in place of a native id when the channel is invalidated.
          if (Invalidated)
            return 0;

          return drdapi.Module1.dr_txchannel_get_id(
              (drdapi.dr_txchannel*)m_id);
        }
      }
    }

    internal override unsafe bool IsStale
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        lock (m_lock)
        {
          if (Invalidated)
            return false;
          return 1 ==
              drdapi.Module1.dr_txchannel_is_stale(
                  (drdapi.dr_txchannel*)m_id);
        }
      }
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        // Only the managed dispose path clears the handle. Dispose(false) does nothing.
        ProtectedDispose();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
