/*
 * Drives an encoder with an optional knob touch sensor and an optional push switch in tile test
 * mode, and uses the encoder's LED to show its state. CollatePrepareData limits the encoder to the
 * range 0 up to just under 3, so the integer part of a position picks red, green or blue. Encoder
 * moves arrive at Input and HandleMove, touches at ToggleLed and presses at HandleSwitchEvent.
 * Each of these updates the shared state (step index, touch flag and on flag) and then recolours
 * through SetLedColour or SetWhiteIfMinOrMax, which all end in SetColour. OnTestModeChanged must
 * run after each mode change to reset the LED and the encoder position.
 */
using System.Diagnostics;

namespace PRIRORA.DeviceManagement
{
    using AssignerLib;
    using NetworkTypes;
    using UtilsLib;

    public class TestEncoderAndFlagFunction : TileTestFunction
    {
        #region Fields

        private const double s_min = 0.0;
        /// <summary>
        /// Step index last shown on the LED: 0 to 2 for a colour, or 3 after the LED was set white
        /// or off.
        /// </summary>
        private int m_colourIndex;
        /// <summary>
        /// True while the knob is touched; only ToggleLed sets it.
        /// </summary>
        private bool m_pushPressed;
        protected bool m_pressed;
        /// <summary>
        /// Whether the LED stays lit white while the knob is not touched; switch presses toggle it
        /// in interactive mode.
        /// </summary>
        protected bool m_on;
        /// <summary>
        /// Colour for each encoder step, where the step is the integer part of the position, 0 to
        /// 2.
        /// </summary>
        private static readonly LedColourType[] s_colourSelector = new[] { LedColourType.Red, LedColourType.Green, LedColourType.Blue };
        private static readonly string[] encoderNameArray = { "TstE", "Test Enc", "Test Encoder" };
        private readonly EventSwitchAssignerFunction m_pushButton;
        /// <summary>
        /// Just under the colour count, so the top position still truncates to the last valid
        /// index: 3 - 0.01 = 2.99, and (int)2.99 is 2.
        /// </summary>
        private static readonly double s_max = s_colourSelector.Length - 0.01;
        private static readonly RealValueEventArgs s_initialPosition = new RealValueEventArgs(s_min);
        private readonly bool m_hasTouchSense;
        private readonly bool m_hasSwitch;
        /// <summary>
        /// Last raw encoder position, kept so SetLedColour can recolour from it after a touch or a
        /// press.
        /// </summary>
        private double m_value;

        #endregion Fields

        #region Constructors

        public TestEncoderAndFlagFunction(string name,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          bool hasTouchSense = true,
                                          bool hasSwitch = true)
            : base(name,
                   regularity,
                   regular,
                   index,
                   DisplayAs.DisplayAsInt,
                   s_initialPosition)
        {
            m_hasTouchSense = hasTouchSense;
            m_hasSwitch = hasSwitch;
            m_value = s_initialPosition.RealValue;

            // ToggleLed is passed as the handler for the .Touch function; only the .Switch
            // function is kept in a field, because SetColour sends LED states through it.
            new EventSwitchAssignerFunction(
                                  name + ".Touch",
                                  regularity,
                                  regular,
                                  index,
                                  encoderNameArray,
                                  ToggleLed,
                                  LedStatus.Off);

            m_pushButton = new EventSwitchAssignerFunction(
                                 name + ".Switch",
                                 regularity,
                                 regular,
                                 index,
                                 encoderNameArray,
                                 HandleSwitchEvent,
                                 LedStatus.Off);
        }

        #endregion Constructors

        #region Properties
        #endregion Properties

        #region Methods

        internal override void OnTestModeChanged()
        {
            // Validity returns to unknown on every mode change; in whack-a-mole it becomes valid
            // again only when HandleMove sees the encoder at or below 0.
            SetInputValidity(InputValidity.InputValidUnknown, true);
            SetOutputValidity(OutputValidity.OutputValidUnknown, true);

            double value = 0;

            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                case TileTestModeType.Soak:
                    m_on = false;
                    break;

                // Whack-a-mole starts lit white with the encoder at its top, so the tester has to
                // turn it down to 0.
                case TileTestModeType.WhackAMole:
                    m_on = true;
                    value = s_max;
                    break;
            }

            m_colourIndex = (int)value;
            // Shows white in whack-a-mole and off in interactive and soak; this also sets the step
            // index to 3.
            ApplyWhiteOrOff(m_on);
            // Moves the encoder to 0, or to s_max in whack-a-mole.
            SendToDisplays(new RealValueEventArgs(value));
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values that are not real values are ignored here.
            if (e is RealValueEventArgs realE)
            {
                HandleMove(realE);
                SendToDisplays(realE);
            }
        }

        private void HandleMove(RealValueEventArgs valueArgs)
        {
            if (TestMode == TileTestModeType.Interactive)
            {
                m_value = valueArgs.RealValue;
                // Truncation gives the colour step; for example, position 1.7 is step 1, which is
                // green.
                int value = (int)valueArgs.RealValue;
                s_testModeTrace.TraceEvent(TraceEventType.Information, $"{nameof(TestEncoderAndFlagFunction)}: Set position of {Name} to {value} in {TestMode}");

                // Handles the cases where touch sense, the switch or both are missing.
                if (!m_hasTouchSense || !m_hasSwitch)
                {
                    // Reaching exactly s_max turns the LED white, unless the encoder has only a
                    // switch and is off.
                    var setWhite = SetWhiteIfMinOrMax(true);
                    if (!m_hasTouchSense && !m_hasSwitch && !setWhite)
                    {
                        // With neither touch sense nor a switch, reaching exactly s_min turns the
                        // LED off.
                        setWhite = SetWhiteIfMinOrMax(false);
                        if (!setWhite)
                        {
                            // No knob touch or switch: Only change LED if the display step has changed.
                            if (value != m_colourIndex)
                            {
                                m_colourIndex = value;
                                SetLedColourFromIndex();
                            }
                        }
                    }
                    else if ((BaseColour != LedColourType.NotSet
                              || m_pushPressed && !m_hasSwitch)
                             && value != m_colourIndex
                             && !setWhite)
                    {
                        // Only one of knob touch and switch: Only change LED if the display step has changed,
                        // and either we are not off, or the knob is touched and there is no switch.
                        m_colourIndex = value;
                        SetLedColour();
                    }
                }
                else
                {
                    // Knob touch and switch: Only change LED if the display step has changed,
                    // and either we are not off, or the knob is touched.
                    if ((BaseColour != LedColourType.NotSet
                         || m_pushPressed) && (value != m_colourIndex))
                    {
                        m_colourIndex = value;
                        SetLedColour();
                    }
                }
            }
            else if (TestMode == TileTestModeType.WhackAMole)
            {
                // Any position at or below 0 completes the whack-a-mole task and marks the
                // function valid.
                if (valueArgs.RealValue <= 0)
                {
                    s_testModeTrace.TraceEvent(TraceEventType.Information, $"{nameof(TestEncoderAndFlagFunction)}: Position of {Name} now at {0} in {TestMode}");
                    SetInputValidity(InputValidity.InputValid, true);
                    SetOutputValidity(OutputValidity.OutputValid, true);
                }
            }
        }

        private void ToggleLed(
            EventSwitchAssignerFunction assignerFunction,
            SwitchValueEventArgs args)
        {
            // Touch matters only in interactive mode, and only on hardware that has touch sense.
            if (TestMode != TileTestModeType.Interactive
                || !m_hasTouchSense)
            {
                return;
            }

            switch (args.SwitchValue)
            {
                case SwitchEventType.Press:
                    m_pushPressed = true;
                    break;

                case SwitchEventType.Release:
                    m_pushPressed = false;
                    break;

                // Other switch event types leave the touch state and the LED unchanged.
                default:
                    return;
            }

            SetLedColour();
        }

        protected virtual void HandleSwitchEvent(
            EventSwitchAssignerFunction assignerFunction,
            SwitchValueEventArgs args)
        {
            // Without a switch, press and release events are ignored completely.
            if (!m_hasSwitch)
            {
                return;
            }

            switch (args.SwitchValue)
            {
                case SwitchEventType.Press:
                    m_pressed = true;
                    switch (TestMode)
                    {
                        case TileTestModeType.Interactive:
                            // Each press flips whether the LED stays lit white while untouched.
                            m_on = !m_on;
                            break;
                        case TileTestModeType.WhackAMole:
                            // In whack-a-mole a press turns the LED off but leaves m_on unchanged.
                            ApplyOff();
                            break;
                    }
                    break;

                case SwitchEventType.Release:
                    m_pressed = false;
                    break;

                default:
                    return;
            }

            // In interactive mode the LED is recoloured on both press and release; in other modes
            // only the whack-a-mole press above changes it.
            if (TestMode == TileTestModeType.Interactive)
            {
                SetLedColour();
            }
        }

        /// <summary>
        /// Chooses the LED state from the controls present. With a switch and touch sense: the step
        /// colour while touched, otherwise white if on or off. With a switch only: the step colour
        /// while on, otherwise off. With touch sense only: the step colour while touched, otherwise
        /// off. With neither: nothing changes here, because HandleMove sets the colour itself.
        /// </summary>
        private void SetLedColour()
        {
            if (m_hasSwitch)
            {
                if (m_hasTouchSense)
                {
                    if (m_pushPressed)
                    {
                        // The step comes from the stored position, so touching the knob after a
                        // move shows that position's colour.
                        m_colourIndex = (int)m_value;
                        SetLedColourFromIndex();
                    }
                    else
                    {
                        ApplyWhiteOrOff(m_on);
                    }
                }
                else
                {
                    if (m_on)
                    {
                        m_colourIndex = (int)m_value;
                        SetLedColourFromIndex();
                    }
                    else
                    {
                        ApplyWhiteOrOff(m_on);
                    }
                }
            }
            else
            {
                if (m_hasTouchSense)
                {
                    if (m_pushPressed)
                    {
                        m_colourIndex = (int)m_value;
                        SetLedColourFromIndex();
                    }
                    else
                    {
                        ApplyWhiteOrOff(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true and shows white (true) or off (false) when the position equals s_max or
        /// s_min exactly; only exact equality counts, so a position of 2.98 still shows blue.
        /// </summary>
        private bool SetWhiteIfMinOrMax(bool white)
        {
            var show = white ? s_max : s_min;
            // A switch-only encoder that is off stays off, even at the ends of its travel.
            if (m_hasSwitch && !m_hasTouchSense && !m_on)
            {
                return false;
            }
            if (m_value == show)
            {
                ApplyWhiteOrOff(white);
                return true;
            }
            return false;
        }

        protected void ApplyWhiteOrOff(bool white)
        {
            SetColour(white ? LedColourType.White : LedColourType.NotSet);
            // 3 lies outside the colour steps 0 to 2, so any step HandleMove sees next differs
            // from it and is recoloured.
            m_colourIndex = 3;
        }

        protected void ApplyOff()
        {
            SetColour(LedColourType.NotSet);
        }

        /// <summary>
        /// m_colourIndex must be 0 to 2 here; each caller in this class sets it from the position
        /// just before calling.
        /// </summary>
        private void SetLedColourFromIndex()
        {
            SetColour(s_colourSelector[m_colourIndex]);
        }

        private void SetColour(LedColourType colour)
        {
            // NotSet means no colour, so the LED status is off; any other colour lights the LED.
            var state = colour == LedColourType.NotSet
                            ? LedStatus.Off
                            : LedStatus.On;
            // The LED value goes out through the switch function's displays, and the same colour
            // becomes this function's base colour.
            m_pushButton.SendToDisplays(LedValueEventArgs.Create(state, colour));
            SetBaseColour(colour, true);
        }

        protected override void CollatePrepareData()
        {
            PrepareData ??= new RealPrepareEventArgs();

            var prepareArgs = PrepareData as RealPrepareEventArgs;
            PriroraAssert.Assert(prepareArgs != null,
                          $"{nameof(TestEncoderAndFlagFunction)} prepare data is null.");
            // The travel and scaled ranges are both 0 to s_max, so each reported position is a
            // step number plus a fraction.
            prepareArgs.TravelMin = prepareArgs.ScaledMin = 0.0;
            prepareArgs.TravelMax = prepareArgs.ScaledMax = s_max;

            base.CollatePrepareData();
        }

        /// <summary>
        /// In soak mode the LED colour is set directly and the encoder is parked at the top of its
        /// range.
        /// </summary>
        public override void UpdateSoakColour(LedColourType colour)
        {
            SetColour(colour);
            SendToDisplays(new RealValueEventArgs(s_max));
        }

        #endregion Methods
    }
}
