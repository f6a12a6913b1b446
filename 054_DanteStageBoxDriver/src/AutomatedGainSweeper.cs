/*
 * Drives a repeating up-and-down gain ramp on every analogue input channel of a fixed set of
 * Stagebox drivers. A System.Timers.Timer fires every SweepDurationMs / NumStepsPerSweep
 * milliseconds. On each tick the current gain moves by one increment and reverses direction at
 * either bound, and that gain is requested on all inputs. Set the duration before
 * StartSweepProgramme, because its setter throws while the timer runs. Stopping leaves the timer
 * allocated, and only Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
  internal sealed class AutomatedGainSweeper
    : IDisposable
  {
    public const uint MillisecondsPerSecond = 1000;

    //--- Statics ---//
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AutomatedGainChangeProgramme");

    //--- Constructors ---//
    public AutomatedGainSweeper(IEnumerable<StageBoxDeviceDriver> driversToAutomate)
    {
      PriroraAssert.Assert(driversToAutomate != null);
      PriroraAssert.Assert(PriroraAssert.ForAll(driversToAutomate, p => p != null));

      // The drivers are copied into an array, so later changes to the caller's sequence do not
      // alter the targets.
      m_targets = driversToAutomate.ToArray();
      // Field initializers run before this body, so the first interval comes from the defaults:
      // 10000 ms / 500 steps gives a 20 ms tick.
      m_updateTimer = new Timer(TimerUpdateInterval) { AutoReset = true };
      m_updateTimer.Elapsed += Timer_Elapsed;

      // With the defaults this gives (1 - 0) / 500 = 0.002 dB per tick.
      RecalcUpdateIncrement();
    }

    //--- Properties ---//
    public double SweepDurationMs
    {
      get { return m_sweepDurationMs; }
      set
      {
        PriroraAssert.Assert((value >= MinSweepDurationMs));
        if (m_updateTimer.Enabled)
          throw new InvalidOperationException("Can not change sweep duration while programme is underway");

        m_sweepDurationMs = value;
        m_updateTimer.Interval = TimerUpdateInterval;
      }
    }

    public uint NumStepsPerSweep
    {
      get { return m_numStepsPerSweep; }
      set
      {
        PriroraAssert.Assert((value > 1));
        m_numStepsPerSweep = value;
        if (value > 0)
        {
          m_updateTimer.Interval = TimerUpdateInterval;
          RecalcUpdateIncrement();
        }
      }
    }

    public float MinGain
    {
      get { return m_minGain; }
      set
      {
        m_minGain = value;
        // Keeps MaxGain at least 1 above MinGain by pushing it up. For example, with MaxGain at 1,
        // setting MinGain to 5 makes MaxGain 6.
        if (m_minGain >= m_maxGain - 1f)
        {
          m_maxGain = m_minGain + 1f;
        }
        RecalcUpdateIncrement();
      }
    }

    public float MaxGain
    {
      get { return m_maxGain; }
      set
      {
        m_maxGain = value;
        // This is the mirror rule and pushes MinGain down. For example, with MinGain at 0, setting
        // MaxGain to -3 makes MinGain -4.
        if (m_maxGain <= m_minGain + 1f)
        {
          m_minGain = m_maxGain - 1f;
        }
        RecalcUpdateIncrement();
      }
    }

    public bool IsSweepProgrammeRunning
    {
      get { return m_updateTimer.Enabled; }
    }

    //--- Methods ---//
    public bool StartSweepProgramme()
    {
      if (IsSweepProgrammeRunning)
        return false;

      // Each start begins at MinGain, but the increment keeps the sign it had when the sweep
      // stopped. If that sign was negative, the first tick clamps at MinGain and flips the
      // increment upward.
      m_currentSweepGain = MinGain;
      m_updateTimer.Start();
      return true;
    }

    public bool StopSweepProgramme()
    {
      if (!IsSweepProgrammeRunning)
        return false;

      m_updateTimer.Stop();
      return true;
    }

    //--- Non public stuff ---//
    private double TimerUpdateInterval
    {
      // The division is done in float, so the millisecond interval has only float precision.
      get { return (float)SweepDurationMs / (float)NumStepsPerSweep; }
    }

    private void RecalcUpdateIncrement()
    {
      m_updateIncrement = (MaxGain - MinGain) / (float)NumStepsPerSweep;
    }

    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("Timer_Elapsed");
        // Elapsed is raised on thread-pool threads, so ticks can overlap. The lock makes each
        // read-modify-write of the current gain and the increment run one at a time.
        lock (m_updateLock)
          UpdateEmulators();
      }
      catch (Exception exc)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", exc);
        // The error is always traced, and it is rethrown only when the process is set to terminate
        // on unhandled exceptions.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void UpdateEmulators()
    {
      var targetGain = m_currentSweepGain + m_updateIncrement;
      // Reaching either bound reverses the increment and clamps the step to that bound. For
      // example, with a range of 0..1 and a step of 0.002, a target of 1.001 from 0.999 becomes 1,
      // and later ticks descend.
      if (targetGain >= MaxGain)
      {
        m_updateIncrement *= -1f;
        targetGain = MaxGain;
      }
      else if (targetGain <= MinGain)
      {
        m_updateIncrement *= -1f;
        targetGain = MinGain;
      }

      ChangeEmulatorsGain(targetGain);

      m_currentSweepGain = targetGain;
    }

    private void ChangeEmulatorsGain(float gain)
    {
      var analogueInputs = m_targets.SelectMany(d => d.DanteDeviceIO)
                                    .OfType<AnalogueInputChannel>();

      foreach (var input in analogueInputs)
      {
        input.Gain.RequestSet(gain);
      }
    }

    public void Dispose()
    {
      StopAndReleaseUpdateTimer(true);
    }

    private void StopAndReleaseUpdateTimer(bool disposing)
    {
      // Once m_cleanedUp is set, a second Dispose does nothing.
      if (!disposing || m_cleanedUp) return;

      m_updateTimer.Elapsed -= Timer_Elapsed;
      m_updateTimer.Stop();
      m_updateTimer.Dispose();

      m_cleanedUp = true;
    }

    private volatile bool m_cleanedUp;
    private readonly object m_updateLock = new object();
    private readonly StageBoxDeviceDriver[] m_targets;
    private float m_currentSweepGain;
    private readonly Timer m_updateTimer;
    private double m_sweepDurationMs = 10000;
    private uint m_numStepsPerSweep = 500;
    private float m_minGain;
    private float m_maxGain = 1;
    private float m_updateIncrement;

    private const double MinSweepDurationMs = 2;
  }
}
