using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement
{
    /// <summary>
    /// Performs fader calibration
    /// </summary>
    public class TileFaderCalibrator : ICalibratesFaders, IDisposable
    {
        /// <summary>
        /// Responds to a fader calibration request from the tile by storing the given values to persistent
        /// storage.
        /// </summary>
        public delegate void StoreFaderCalibrationDelegate(string tileSerial, List<FaderController> faderControllers);

        private bool _inFaderCalibrationMode;
        private readonly PriroraDevice _priroraDevice;
        private List<FaderController> _faderControllers;
        private readonly bool _touchCalibrationRequired;
        private bool _inFaderTouchCalibrationMode;
        private readonly StoreFaderCalibrationDelegate _storeFaderCalibrationDelegate;
        /// <summary>
        /// Signalled by TouchCalibrationComplete or by a disconnect during touch calibration. Only
        /// the worker thread waits on it.
        /// </summary>
        private readonly AutoResetEvent _touchCalibrationComplete = new AutoResetEvent(false);
        private bool _calibrationSetupComplete;

        public TileFaderCalibrator(PriroraDevice priroraDevice, bool touchCalibrationRequired, StoreFaderCalibrationDelegate storeFaderCalibrationDelegate)
        {
            _priroraDevice = priroraDevice;
            _faderControllers = new List<FaderController>();
            _touchCalibrationRequired = touchCalibrationRequired;
            _storeFaderCalibrationDelegate = storeFaderCalibrationDelegate;
        }

        public TileFaderCalibrator(PriroraDevice priroraDevice, IReadOnlyList<FaderController> faderControllers, bool touchCalibrationRequired, StoreFaderCalibrationDelegate storeFaderCalibrationDelegate): this(priroraDevice, touchCalibrationRequired, storeFaderCalibrationDelegate)
        {
            AddFaderControllers(faderControllers);
        }

        #region static data members...

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TileFaderCalibrator", SourceLevels.Information);

        #endregion

        public bool InFaderCalibrationMode
        {
            get { return _inFaderCalibrationMode; }
            private set { _inFaderCalibrationMode = value; }
        }

        public void SetFaderControllers(IReadOnlyList<FaderController> faderControllers)
        {
            if (_calibrationSetupComplete)
            {
                Log.TraceEvent(TraceEventType.Error,
                    "SetFaderControllers called after calibration has been invoked. Ignoring request.");
                return;
            }
            // Copies the given list, so later changes to the caller's list do not affect
            // calibration.
            _faderControllers = new List<FaderController>(faderControllers);
        }

        public void AddFaderControllers(IReadOnlyList<FaderController> faderControllers)
        {
            if (_calibrationSetupComplete)
            {
                Log.TraceEvent(TraceEventType.Error,
                    "AddFaderControllers called after calibration has been invoked. Ignoring request.");
                return;
            }
            _faderControllers.AddRange(faderControllers);
        }

        /// <summary>
        /// Starts a thread to run through the process of calibrating all fader data, and then signaling touch to
        /// start calibrating touch.
        /// </summary>
        /// <param name="longInitialPause">If true, pauses for 3 seconds before moving faders to min/max, else only
        /// 750ms</param>
        public void CalibrateFaders(bool longInitialPause = false)
        {
            // Set before the count check and never cleared, so the fader list stays fixed after
            // the first call, even with zero faders or when the call returns early.
            _calibrationSetupComplete = true;
            Log.TraceEvent(TraceEventType.Verbose, "Requesting fader calibration of {0} faders for 0x{1:X4}",
                _faderControllers.Count, _priroraDevice.TileId);
            // With no faders, no thread starts, InFaderCalibrationMode stays false and the store
            // delegate is never called.
            if (_faderControllers.Count > 0)
            {
                try
                {
                    // Test that the calibration is not already in progress.
                    if (_faderControllers.Exists(c => c.InCalibrationMode))
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Still running last calibration.");
                        return;
                    }

                    // Start the thread to run the calibration.
                    Thread workerThread =
                        new Thread(CalibrateThread) { IsBackground = true, Name = "Tile Fader Calibrate Thread" };
                    ThreadManager.Add(workerThread);
                    // The flag is boxed into the thread argument and unboxed by CalibrateThread.
                    workerThread.Start(longInitialPause);
                }
                catch (System.Exception e)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "CalibrateFaders error: {0}", e.Message);
                    // re-raise the exception if we're in debug mode, otherwise swallow it
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// Performs the calibration sequence on a worker thread...
        /// 1. Starts calibration on every fader
        /// 2. Pauses 3000ms (or 750ms) for the initial movements
        /// 3. Steps faders through NumCalibrationSteps positions, pausing for 750ms after each move and then
        ///    adding a calibration reading to each fader.
        /// 4. If required, runs fader touch calibration, then ends calibration and stores the results.
        /// </summary>
        private void CalibrateThread(object obj)
        {
            ThreadManager.Add((string)null);
            try
            {
                bool longInitialPause = (bool)obj;
                Log.TraceEvent(TraceEventType.Information, 0, "Starting fader calibration for tile: 0x{0:X4}",
                    _priroraDevice.TileId);
                InFaderCalibrationMode = true;

                // Start fader calibration mode
                foreach (FaderController faderController in _faderControllers)
                {
                    faderController.StartCalibration();
                }

                // Pause for initial movements
                Thread.Sleep(longInitialPause ? 3000 : 750);

                // Run through calibration steps, quitting early if all faders have cancelled.
                for (int calibrationStep = 0;
                    calibrationStep < FaderController.NumCalibrationSteps;
                    calibrationStep++)
                {
                    // Move to next mark
                    bool cancelledAll = true;
                    foreach (FaderController faderController in _faderControllers)
                    {
                        // This sets the destination for the fader and waits for it to stop moving
                        if (!faderController.CalibrationCancelled)
                        {
                            // Faders that have cancelled are no longer moved, and once every fader
                            // has cancelled the step loop ends.
                            faderController.SetPositionFromCalibrationStep(calibrationStep);
                            cancelledAll = false;
                        }
                    }

                    if (cancelledAll)
                    {
                        Log.TraceEvent(TraceEventType.Warning, "Fader calibration for tile: 0x{0:X4} cancelled for all faders", _priroraDevice.TileId);
                        break;
                    }
                    // Faders settle before reading. With 5 steps and the short pause, the sweep
                    // takes at least 750 + 5 × 750 = 4500 ms plus movement time.
                    Thread.Sleep(750);

                    // Add the completed reading to the fader
                    foreach (FaderController faderController in _faderControllers)
                    {
                        // Every fader gets the reading call, cancelled or not.
                        faderController.AddCalibrationReading(calibrationStep);
                    }
                }

                // Start fader touch calibration mode, if required
                if (_touchCalibrationRequired && _priroraDevice.IsConnected)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "Starting fader touch calibration for tile: 0x{0:X4}",
                        _priroraDevice.TileId);
                            
                    // Touch calibration done via sending a special message
                    _touchCalibrationComplete.Reset();
                    // Set before the message is queued, so a disconnect at any point during the
                    // wait can release it through HandleTileDisconnect.
                    _inFaderTouchCalibrationMode = true;
                    SendStartFaderTouchCalibration();
                    // Fader touch calibration will call _touchCalibrationComplete.Set()
                    if (!_touchCalibrationComplete.WaitOne(14000))
                    {
                        Log.TraceEvent(TraceEventType.Warning, 0,
                            "Timed out waiting for fader touch calibration to complete for tile: 0x{0:X4}",
                            _priroraDevice.TileId);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Information, 0,
                            "Finished waiting for fader touch calibration to complete for tile: 0x{0:X4}",
                            _priroraDevice.TileId);
                    }
                    _inFaderTouchCalibrationMode = false;
                }

                // Cleanup - reset faders, no longer valid
                foreach (FaderController faderController in _faderControllers)
                {
                    // Runs after a cancel, timeout or disconnect alike, so faders always leave
                    // calibration mode unless an exception occurs earlier.
                    faderController.EndCalibration();
                }

                // Pass the calibration data back to the specified delegate.
                if (_priroraDevice.IsConnected)
                    _storeFaderCalibrationDelegate?.Invoke(_priroraDevice.Serial, _faderControllers);
            }
            catch (System.Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CalibrateThread error: {0}", e.Message);
                // re-raise the exception if we're in debug mode, otherwise swallow it
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                // Cleared even when the run throws, so InFaderCalibrationMode does not stay true
                // after a failure.
                InFaderCalibrationMode = false;
            }
        }

        private void SendStartFaderTouchCalibration()
        {
            // The message carries only the filter byte and no payload.
            TxMessage message = TxMessage.Allocate((byte)MessageFilter.StartFaderTouchCalibration);
            message.End();
            _priroraDevice.QueueForSend("StartFaderTouchCalibration", message);
        }

        #region ICalibratesFaders Members

        void ICalibratesFaders.TouchCalibrationComplete()
        {
            // May arrive when no thread is waiting. The event then stays signalled until the next
            // reset before a wait.
            _touchCalibrationComplete.Set(); // Thread will take back off CalibrateThread
        }

        #endregion

        public void HandleTileDisconnect()
        {
            // Only the touch wait is released. A fader sweep that is in progress is not
            // interrupted by a disconnect.
            if (_inFaderTouchCalibrationMode)
            {
                // When disconnected, should not exit and calibration code should bail:
                Log.TraceEvent(TraceEventType.Warning, 
                    "Tile Disconnect cancelling wait for fader touch calibration for tile 0x{0:X4}",
                    _priroraDevice.TileId);
                _touchCalibrationComplete.Set();
            }
        }
        #region implementation of IDisposable

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                _touchCalibrationComplete.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
