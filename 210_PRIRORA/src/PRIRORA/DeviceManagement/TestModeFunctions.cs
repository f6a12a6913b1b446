/*
 * Defines test-mode behaviour for push switches. TestPushSwitchFunction drives one LED from switch
 * events: it lights the LED on entering WhackAMole, and toggles or sets it in Interactive.
 * TestPushSwitchFunctionWithExtraLeds adds separately named LED functions and steps a single lit
 * LED through them on each release. It passes mode and soak colour changes on to every extra.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
    public class TestPushSwitchFunction : TileTestFunction
    {
        private bool _functionState;

        public TestPushSwitchFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null)
        {
        }

        /// <summary>
        /// WhackAMole starts with the LED lit for the tester to clear, and every other mode starts
        /// it dark.
        /// </summary>
        internal override void OnTestModeChanged()
        {
            switch (TestMode)
            {
                case TileTestModeType.Off:
                case TileTestModeType.Interactive:
                case TileTestModeType.Soak:
                    _functionState = false;
                    break;
                case TileTestModeType.WhackAMole:
                    _functionState = true;
                    break;
            }

            SetLedState(_functionState);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Non-switch events are ignored, and modes other than Interactive and WhackAMole
            // ignore switch input.
            if (!(e is SwitchValueEventArgs switchEvent))
            {
                return;
            }

            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                {
                    var tmpState = _functionState;

                    // Release toggles the state, On and Off force it, and other switch values keep
                    // it.
                    switch (switchEvent.SwitchValue)
                    {
                        case SwitchEventType.Release:
                            tmpState = !tmpState;
                            break;
                        case SwitchEventType.On:
                            tmpState = true;
                            break;
                        case SwitchEventType.Off:
                            tmpState = false;
                            break;
                    }

                    // The LED is resent only when the state actually changes.
                    if (tmpState != _functionState)
                    {
                        s_testModeTrace.TraceEvent(
                            TraceEventType.Information,
                            $@"TestPushSwitchFunction.Input: Set state of {Name} to {tmpState} in {TestMode} from {switchEvent.SwitchValue}");
                        _functionState = tmpState;
                        SetLedState(_functionState);
                    }
                }
                    break;
                case TileTestModeType.WhackAMole:
                    // Note that we sometimes get a SWITCH_PRESSED value as part of changing mode, so we don't act on it
                    if (switchEvent.SwitchValue == SwitchEventType.Release || switchEvent.SwitchValue == SwitchEventType.On)
                    {
                        s_testModeTrace.TraceEvent(
                            TraceEventType.Information,
                            $@"TestPushSwitchFunctio.Input: Set state of {Name} to {false} in {TestMode}");
                        // Only the LED is turned off, and _functionState stays as it was set on
                        // entering the mode.
                        SetLedState(false);
                    }
                    break;
            }
        }

        internal virtual void SetLedState(bool state)
        {
            SendToDisplays(state ? LedArgsOn : LedArgsOff);
        }
    }

    public class TestPushSwitchFunctionWithExtraLeds : TestPushSwitchFunction
    {
        private readonly int _numExtraLeds;
        private readonly List<TestPushSwitchFunction> _extraLeds = new List<TestPushSwitchFunction>();
        private int _ledNum;

        /// <summary>
        /// A count below one leaves no extras and _numExtraLeds at zero, so only the main LED takes
        /// part in the cycle.
        /// </summary>
        public TestPushSwitchFunctionWithExtraLeds(string name, AssignerRegularity regularity, int regular, int index, int numExtraLeds)
            : base(name, regularity, regular, index)
        {
            if (numExtraLeds < 1)
            {
                return;
            }

            _numExtraLeds = numExtraLeds;

            for (int i = 1; i <= numExtraLeds; i++)
            {
                // Extras share this function's regularity and indices and are named with .LED plus
                // a 1-based number.
                _extraLeds.Add(new TestPushSwitchFunction(name + @".LED" + i, regularity, regular, index));
            }
        }

        public override TileTestModeType TestMode
        {
            get => base.TestMode;

            // Setting the base mode runs this class's OnTestModeChanged, which resets the cycle.
            // Each extra then receives the new mode and runs its own handling.
            set
            {
                base.TestMode = value;

                foreach (var led in _extraLeds)
                {
                    led.TestMode = value;
                }
            }
        }

        internal override void OnTestModeChanged()
        {
            _ledNum = 0;

            base.OnTestModeChanged();

            foreach (var led in _extraLeds)
            {
                led.OnTestModeChanged();
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is SwitchValueEventArgs switchEvent))
            {
                return;
            }

            // Only releases advance the cycle, and this override does not use the base class's
            // toggle logic.
            if (switchEvent.SwitchValue != SwitchEventType.Release)
            {
                return;
            }

            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                {
                    // With N extras, _ledNum 0 to N-1 lights that extra alone, N lights only the
                    // main LED, and N+1 leaves all of them dark. For example, N=2 steps through
                    // LED1, LED2, main, none, then LED1 again.
                    if (_ledNum < _numExtraLeds)
                    {
                        SetLedState(false/*I.e. do not include pushswitch LED in set*/);

                        for (int i = 0; i < _extraLeds.Count; i++)
                        {
                            _extraLeds[i].SetLedState(_ledNum == i);
                        }
                    }
                    else
                    {
                        SetLedState(_ledNum == _numExtraLeds);

                        foreach (var led in _extraLeds)
                        {
                            led.SetLedState(false);
                        }
                    }
                }
                    break;
                case TileTestModeType.WhackAMole:
                    // Each release clears the next LED in order, extras first and main last, and
                    // the N+1 step clears nothing.
                    if (_ledNum < _numExtraLeds)
                    {
                        _extraLeds[_ledNum].SetLedState(false);
                    }
                    else if (_ledNum == _numExtraLeds)
                    {
                        SetLedState(false);
                    }
                    break;
            }

            _ledNum++;
            // Wraps after N+1, which gives N+2 steps per cycle.
            if (_ledNum > _numExtraLeds + 1)
            {
                _ledNum = 0;
            }
        }

        /// <summary>
        /// Extras follow the same soak colour as the main LED.
        /// </summary>
        public override void UpdateSoakColour(LedColourType colour)
        {
            base.UpdateSoakColour(colour);

            foreach (var led in _extraLeds)
            {
                led.UpdateSoakColour(colour);
            }
        }
    }
}
