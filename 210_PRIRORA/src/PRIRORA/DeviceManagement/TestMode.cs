/*
 * Holds the current tile test mode and fans it out. Mode changes arrive from an assigner control's
 * DisplayChanged event, switch device-manager test mode on or off, and are pushed to every
 * registered TileTestFunction. In Soak mode a timer steps every function's LED colour through
 * green, yellow and red every two seconds. AddFunction and the timer thread share the function
 * list, and both guard it by locking the list itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement
{
    public class TestMode : Singleton<TestMode>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TestMode");
        private readonly List<TileTestFunction> _functions = new List<TileTestFunction>();
        private TileTestModeType _testMode;
        private LedColourType _soakColour = LedColourType.Green;
        private readonly Timer _soakTimer;

        public TestMode()
        {
            _soakTimer = new Timer(SoakTimerCallback);
            // The timer starts disabled, and only entering Soak mode arms it.
            _soakTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // ReSharper disable once ObjectCreationAsStatement
            new EventAssignerControl(
                @"TileTestModeMonitor",
                AssignerRegularity.PerConsole,
                0, // Dummy
                0) // Dummy
                .DisplayChanged +=
                TileTestModeMonitor_DisplayChanged;
        }

        public void Init()
        {
        }

        /// <summary>
        /// Registering the same function twice is ignored. A new function is given the current mode
        /// before it is added, which runs its mode-change handling.
        /// </summary>
        public void AddFunction(TileTestFunction function)
        {
            PriroraAssert.Assert(function != null);
            lock (_functions)
            {
                if (_functions.Contains(function))
                {
                    return;
                }

                function.TestMode = TestModeState;
                _functions.Add(function);
            }
        }

        /// <summary>
        /// Events of any other type leave the mode unchanged.
        /// </summary>
        private void TileTestModeMonitor_DisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<TileTestModeType> modeEvent)
            {
                TestModeState = modeEvent.EnumValue;
            }
        }

        public TileTestModeType TestModeState
        {
            get => _testMode;
            // The field is stored before functions are told, and any mode other than Off enables
            // device test mode.
            set
            {
                _testMode = value;
                bool enable = value != TileTestModeType.Off;
                PriroraDeviceManager.Instance.EnableTestMode(enable);

                foreach (var function in _functions)
                {
                    function.TestMode = value;
                }
                
                // FN-578 - If we're entering soak mode, start the timer to flash the leds on every 2 seconds
                if (value == TileTestModeType.Soak)
                {
                    // Restarting from green and running the callback once shows the first colour
                    // at once instead of after the first two-second period.
                    _soakColour = LedColourType.Green;
                    SoakTimerCallback(null);
                    StartSoakTimer();
                }
                else
                {
                    // Any non-Soak mode, Off included, disarms the timer.
                    StopSoakTimer();
                }
            }
        }
        
        private void StartSoakTimer()
        {
            _soakTimer.Change(2000, 2000);    
        }

        private void StopSoakTimer()
        {
            _soakTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void SoakTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(@"SoakTimerCallback");
                List<TileTestFunction> functions;
                lock (_functions)
                {
                    // Copying the list under the lock lets the LED updates run without holding it,
                    // so AddFunction is not blocked meanwhile.
                    functions = new List<TileTestFunction>(_functions);
                }

                foreach (var function in functions)
                {
                    function.UpdateSoakColour(_soakColour);
                }

                // Advances green to yellow to red and back, so the third timer tick after entering
                // Soak shows green again.
                switch (_soakColour)
                {
                    case LedColourType.Green:
                        _soakColour = LedColourType.Yellow;
                        break;
                    case LedColourType.Yellow:
                        _soakColour = LedColourType.Red;
                        break;
                    case LedColourType.Red:
                        _soakColour = LedColourType.Green;
                        break;
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SoakTimerCallback failed with {0}", ex);
                // Errors are logged, and they are rethrown only when the process is set to
                // terminate on unhandled exceptions.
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
