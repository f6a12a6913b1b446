using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.IO.Faders
{
  /// <summary>
  /// Engages (holds) a fader servo motor via this TileOutput.
  /// 
  /// A motor that has been enabled is disabled automatically 500ms after it
  /// was last enabled. This is largely to stop the motors from chattering,
  /// being too noisy and causing undue wear.
  /// </summary>
  public class FaderMotorEnable : TileOutput
  {
    static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FaderMotorEnable");

    private const int MotorDisableTimeoutMs = 500;
    private const int TimerIntervalMs = 100;

    bool enabled;
    long lastEnableTimestamp;

    static readonly long disableTimeoutTicks;
    static readonly List<FaderMotorEnable> instances;
    static readonly object instancesLock;
    static readonly Timer disableTimer;

    static FaderMotorEnable()
    {
      instances = new List<FaderMotorEnable>();
      instancesLock = new object();

      // Timeout in Stopwatch ticks, so it is right whatever the counter frequency.
      disableTimeoutTicks = (long) (.5*Stopwatch.Frequency); // This is 500ms in counter ticks
      // With 100 ms polling a motor switches off between 500 and about 600 ms after its last
      // enable.
      disableTimer = new Timer(MotorDisableTimerCallback, null, TimerIntervalMs, TimerIntervalMs);
    }

    public FaderMotorEnable(PriroraDevice tile, int num)
      : base(tile, num)
    {
      enabled = false;

      lock (instancesLock)
      {
        instances.Add(this);
      }
    }

    public bool Enable
    {
      get { return enabled; }
      set
      {
        lock (m_lockObject)
        {
          enabled = value;
          // Each enable, including a repeat, restarts the timeout.
          if (enabled)
            lastEnableTimestamp = Stopwatch.GetTimestamp();

          TxMessage txMessage = TxMessage.Allocate(MessageCodes.USB_SET_FADER_MOTOR_ENABLE);
          txMessage.AddByte((byte)m_num);
          txMessage.AddBool(enabled);
          txMessage.End();
          // The key includes the on/off state, so queued enable and disable messages are kept
          // apart.
          string msgKey = GetMessageKey(MessageCodes.USB_SET_FADER_MOTOR_ENABLE) + enabled;
          
          m_tile.QueueForSend(msgKey, txMessage, false);
        }
      }
    }

    public override void Resend()
    {
      lock (m_lockObject)
      {
        Enable = enabled;
      }
    }

    // ---------------------------------------------------------------------
    // Every 100ms the callback thread wakes up to check all registered
    // faders against the current time and disable the motor on any that
    // have been enabled for more than 500ms.
    static void MotorDisableTimerCallback(object state)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("MotorDisableTimerCallback");
        lock (instancesLock)
        {
          foreach (var faderMotorEnable in instances)
          {
            lock (faderMotorEnable.m_lockObject)
            {
              if (faderMotorEnable.enabled)
              {
                var timeSinceChange = Stopwatch.GetTimestamp() - faderMotorEnable.lastEnableTimestamp;
                if (timeSinceChange > disableTimeoutTicks)
                {
                  // Runs on the timer thread while holding instancesLock and the instance's
                  // m_lockObject, which the setter takes again.
                  faderMotorEnable.Enable = false;
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        s_trace.TraceEvent(TraceEventType.Error,
                                   "Unhandled exception in fader motor disable callback: {0}", e);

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
  }
}
