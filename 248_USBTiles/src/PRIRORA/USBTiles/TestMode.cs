/*
 * Holds one process-wide test mode and fans it out to registered tile test functions. The mode is
 * set either through TestModeState or by the TileTestModeMonitor assigner control created in the
 * constructor. Setting it enables tile-manager test mode for anything but PassThrough, pushes the
 * mode to each registered function, and in Soak mode starts a 2-second timer that steps every
 * function through a repeating three-colour cycle. Functions added later receive the current mode
 * when they register.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;



namespace PRIRORA.USBTiles
{
    /// <summary>
    /// TestMode - Sets all Tile and Serial Tile outputs to test values for test/demo purposes
    /// </summary>
    public class TestMode : Singleton<TestMode>
    {
        private static readonly SeverityTraceSource sm_trace = new SeverityTraceSource("TestMode");
        private TileTestModeType m_TestModeType = TileTestModeType.PassThrough;
        public void Init()
        {
        }

        public void AddFunction(TileTestFunction function)
        {
            PriroraAssert.Assert(function != null);
            lock (m_TestFunctionList)
            {
                // Duplicates are ignored, and a new function is given the current mode before it
                // joins the list, so one added after a mode change still starts in that mode.
                if (!m_TestFunctionList.Contains(function))
                {
                    function.TestMode = TestModeState;
                    m_TestFunctionList.Add(function);
                }
            }
        }

        private void OnTestModeMonitorChanged(object sender, ValueEventArgs args)
        {
            EnumValueEventArgs<TileTestModeType> tileTestModeTypeArgs = args as EnumValueEventArgs<TileTestModeType>;
            // Only args carrying a TileTestModeType change the mode; any other args are ignored.
            if (tileTestModeTypeArgs != null)
            {
                TestModeState = tileTestModeTypeArgs.EnumValue;
            }
        }

        public TestMode()
        {
            // start in off mode
            m_Timer = new Timer(SoakTimerCallback);
            // The timer is created idle and fires only after Soak mode starts it.
            m_Timer.Change(Timeout.Infinite, Timeout.Infinite);

            new EventAssignerControl("TileTestModeMonitor", AssignerRegularity.ImmediateEvenIfDisabled, 0, 0)
               .DisplayChanged += OnTestModeMonitorChanged;
        }

        /// <summary>
        /// Gets or sets the test modeState
        /// </summary>
        public TileTestModeType TestModeState
        {
            get { return m_TestModeType; }
            set
            {
                m_TestModeType = value;
                bool enabled = value != TileTestModeType.PassThrough;

                TileManager.Instance.EnableTestMode(enabled);

                foreach (var item in m_TestFunctionList)
                {
                    item.TestMode = value;
                }

                // Entering Soak, even when Soak is already active, restarts the cycle at Pass: the
                // callback runs at once on the caller's thread, and the timer then repeats it
                // every 2000 ms.
                if (value == TileTestModeType.Soak)
                {
                    m_SoakColour = LedColourType.Pass;
                    SoakTimerCallback(null);
                    StartSoakTimer();
                }
                else
                {
                    StopSoakTimer();
                }
            }
        }

        private readonly Timer m_Timer;
        private readonly List<TileTestFunction> m_TestFunctionList = new List<TileTestFunction>();
        private LedColourType m_SoakColour = LedColourType.Pass;
        private void StartSoakTimer()
        {
            m_Timer.Change(2000, 2000);
        }
        private void StopSoakTimer()
        {
            m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        /// <summary>
        /// Rotates the soak Colour
        /// </summary>
        /// <param name="state"></param>
        private void SoakTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SoakTimerCallback");
                List<TileTestFunction> items;
                lock (m_TestFunctionList)
                {
                    // The list is copied under the lock so the UpdateSoakColour calls run without
                    // holding it and AddFunction is not blocked meanwhile.
                    items = new List<TileTestFunction>(m_TestFunctionList);
                }

                foreach (var item in items)
                {
                    item.UpdateSoakColour(m_SoakColour);
                }

                // Advances the colour for the next tick from Pass to Option to Safe and back to
                // Pass; entering Soak at 0 s shows Pass, then Option at 2 s, Safe at 4 s and Pass
                // at 6 s. Any other colour is left as it is.
                switch (m_SoakColour)
                {
                    case LedColourType.Pass:
                        m_SoakColour = LedColourType.Option;
                        break;
                    case LedColourType.Option:
                        m_SoakColour = LedColourType.Safe;
                        break;
                    case LedColourType.Safe:
                        m_SoakColour = LedColourType.Pass;
                        break;
                }
            }
            catch (Exception e)
            {
                sm_trace.TraceEvent(TraceEventType.Error, 0, "SoakTimerCallback failed with {0}", e);

                // When this flag is off, the exception is swallowed after tracing and the timer
                // keeps firing.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // We want to crash here because we'll leave the emulator in an unknown state and probably would not do anything.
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
