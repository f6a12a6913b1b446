/*
 * Drives periodic level updates for a set of registered meter controls from a single timer, and
 * exposes the one constructed manager through the static Instance. Meters are added with AddMeter.
 * StartMeters makes the timer call UpdateLevel on every registered meter immediately and then
 * every 20 ms, and StopMeters halts it. Registration and the update pass share one lock, so the
 * list is never changed while it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;


namespace PRIRORA.DeviceManagement
{
    public class PriroraDeviceMeterManager : IDisposable
    {        
        private const int MeterInterval = 20; //ms

        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("PriroraDeviceMeters", SourceLevels.Information);

        private readonly Timer _updatedMeters;
        private readonly List<MeterAssignerControl> _meters = new List<MeterAssignerControl>(); 
        private readonly object _syncObject = new object();

        private static PriroraDeviceMeterManager _instance;

        public static PriroraDeviceMeterManager Instance
        {
            get { return _instance; }
            protected set { _instance = value; }
        }

        public PriroraDeviceMeterManager()
        {
            PriroraAssert.Assert(Instance == null, "");
            Instance = this;
            // The timer is created with no due time or period, so nothing fires until StartMeters
            // is called.
            _updatedMeters = new Timer(MeterUpdateTimerCallback);
        }

        private void MeterUpdateTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterUpdateTimerCallback");
                // Timer callbacks can overlap if one update pass takes longer than 20 ms; they
                // wait on this lock and run one at a time.
                lock (_syncObject)
                {
                    foreach (MeterAssignerControl meterAssignerControl in _meters)
                    {
                        meterAssignerControl.UpdateLevel();
                    }
                }
            }
            catch (Exception exc)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0,
                    string.Format("MeterUpdateTimerCallback failed with {0}", exc));
                // Otherwise the error is only logged, and the timer keeps firing on its next tick.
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

        public void AddMeter(MeterAssignerControl meter)
        {
            lock (_syncObject)
            {
                _meters.Add(meter);
            }
        }

        public void StartMeters()
        {
            _updatedMeters.Change(0, MeterInterval);
        }

        public void StopMeters()
        {
            _updatedMeters.Change(Timeout.Infinite, Timeout.Infinite);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _updatedMeters.Dispose();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
