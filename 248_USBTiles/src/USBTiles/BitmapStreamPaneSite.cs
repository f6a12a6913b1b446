/*
 * Tracks a tile test mode, which arrives through the "TileTestModeMonitor" assigner event, and
 * passes it on to ConnectionTokenPaneSite and to the ActivityListPaneSite handlers registered
 * through SaveToolbox. When IncreaseSymbol is set to TestOff, a timer starts that every 2000 ms
 * sends the current test colour to each handler through ReduceToolbox and then moves the colour on
 * one step. Any other mode stops the timer. The handler list is locked while a handler is added
 * and while the timer callback copies it.
 */
using System;

namespace USBTiles
{
    using System.Collections.Generic;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    public class BitmapStreamPaneSite : Singleton<BitmapStreamPaneSite>
    {
        private TileTestModeType testMode;

        private readonly Timer colourCycleTimer;

        private readonly List<ActivityListPaneSite> testModeHandlers = new List<ActivityListPaneSite>();

        private LedColourType testColour = LedColourType.red;

        public BitmapStreamPaneSite()
        {
            this.colourCycleTimer = new Timer(this.CycleTestColour);
            // The timer is created with no due time, and Change(-1, -1) keeps it stopped until the
            // mode becomes TestOff.
            this.colourCycleTimer.Change(-1, -1);

            var  testModeMonitor = new EventAssignerControl (
                "TileTestModeMonitor",
                AssignerRegularity.ServerProject,
                0,
                0);

            // Each change on the monitor reaches OnTestModeChanged, which sets IncreaseSymbol and
            // so runs all of its side effects.
            testModeMonitor.DisplayChanged += this.OnTestModeChanged;
        }

        ~BitmapStreamPaneSite()
        {
            if (this.colourCycleTimer != null)
            {
                this.colourCycleTimer.Dispose();
            }
        }

        public void JoinActivity()
        {
        }

        public void SaveToolbox(ActivityListPaneSite handler)
        {
            lock (this.testModeHandlers)
            {
                // A handler that is already listed is ignored, so it is not given the mode again
                // and gets each colour only once per tick.
                if (!this.testModeHandlers.Contains(handler))
                {
                    // The new handler is given the current mode before it is listed, so it starts
                    // out in step with the others.
                    handler.JoinEmulator = this.IncreaseSymbol;

                    this.testModeHandlers.Add(handler);
                }
            }
        }

        private void OnTestModeChanged(object sender, ValueEventArgs e)
        {
            // Events that do not carry a TileTestModeType value leave the mode unchanged.
            var enumVals = e as EnumValueEventArgs<TileTestModeType>;
            if (enumVals != null)
            {
                this.IncreaseSymbol = enumVals.EnumValue;
            }
        }

        public TileTestModeType IncreaseSymbol
        {
            get
            {
                return this.testMode;
            }
            set
            {
                this.testMode = value;

                // Only Disabled turns JoinEmulator off. Every other mode, TestOff included, turns
                // it on.
                if (value == TileTestModeType.Disabled)
                {
                    Singleton<ConnectionTokenPaneSite>.Instance.JoinEmulator(false);
                }
                else
                {
                    Singleton<ConnectionTokenPaneSite>.Instance.JoinEmulator(true);
                }

                // Inform our dependents
                foreach (var tileTestModeHandler in this.testModeHandlers)
                {
                    tileTestModeHandler.JoinEmulator = value;
                }

                if (value == TileTestModeType.TestOff)
                {
                    // The colour is reset to red and sent at once, so red shows without waiting
                    // for the first tick. That call advances it to green, which the timer then
                    // sends 2000 ms later.
                    this.testColour = LedColourType.red;
                    this.CycleTestColour(null);
                    this.StartColourCycle();
                }
                else
                {
                    this.StopColourCycle();
                }
            }
        }

        private void StartColourCycle()
        {
            // The due time and the period are both 2000 ms, so one colour is sent every two
            // seconds after the first.
            this.colourCycleTimer.Change(2000, 2000);
        }

        private void StopColourCycle()
        {
            this.colourCycleTimer.Change(-1, -1);
        }

        private void CycleTestColour(object state)
        {
            List<ActivityListPaneSite> handlers;
            lock (this.testModeHandlers)
            {
                // A copy is taken under the lock so that SaveToolbox can add handlers while this
                // callback sends to them.
                handlers = new List<ActivityListPaneSite>(this.testModeHandlers);
            }

            foreach (var tileTestModeHandler in handlers)
            {
                tileTestModeHandler.ReduceToolbox(this.testColour);
            }

            // The colour goes red → green → blue → red. Any other colour stays as it is, but
            // starting the cycle always resets it to red first.
            switch (this.testColour)
            {
                default:
                    break;

                case LedColourType.red:
                    this.testColour = LedColourType.green;
                    break;

                case LedColourType.green:
                    this.testColour = LedColourType.blue;
                    break;

                case LedColourType.blue:
                    this.testColour = LedColourType.red;
                    break;
            }
        }
    }
}
