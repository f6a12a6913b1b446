/*
 * Extends the encoder test with a row of extra LEDs, each driven by its own
 * TestPushSwitchFunction, and always enables touch sense and the switch on the encoder. Switch
 * presses step through the extra LEDs one at a time, then the encoder's own LED, then all off, and
 * m_itemNumber holds the position in that cycle. Test mode changes and soak colours are passed on
 * to every extra LED, so the extra LEDs follow the encoder.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
    using AssignerLib;

    public class TestEncoderAndFlagFunctionWithExtraLeds : TestEncoderAndFlagFunction
    {
        /// <summary>
        /// The extra LEDs are named .LED1 to .LEDn in order, so index i in this list belongs to
        /// cycle step i.
        /// </summary>
        private readonly List<TestPushSwitchFunction> m_extraLedsList = new List<TestPushSwitchFunction>();
        private readonly int m_numExtraLeds;
        private int m_itemNumber;

        public TestEncoderAndFlagFunctionWithExtraLeds(string name,
                                                       AssignerRegularity regularity,
                                                       int regular,
                                                       int index,
                                                       int numExtraLeds)
            : base(name,
                   regularity,
                   regular,
                   index,
                   hasTouchSense: true,
                   hasSwitch: true)
        {
            // With fewer than one extra LED, the list stays empty and m_numExtraLeds stays 0, so
            // presses only alternate between the encoder LED showing white and off.
            if (numExtraLeds < 1)
            {
                return;
            }

            m_numExtraLeds = numExtraLeds;
            for (int i = 1; i <= numExtraLeds; ++i)
            {
                m_extraLedsList.Add(
                    new TestPushSwitchFunction($"{name}.LED{i}",
                                               regularity,
                                               regular,
                                               index));
            }
        }

        public override TileTestModeType TestMode
        {
            get => base.TestMode;
            set
            {
                base.TestMode = value;
                foreach (var extraLed in m_extraLedsList)
                {
                    extraLed.TestMode = value;
                }
            }
        }

        internal override void OnTestModeChanged()
        {
            // Each mode change restarts the press cycle at the first extra LED.
            m_itemNumber = 0;
            base.OnTestModeChanged();
            foreach (var led in m_extraLedsList)
            {
                led.OnTestModeChanged();
            }
        }

        /// <summary>
        /// Replaces the base handler: m_on is set from the cycle step instead of being toggled, and
        /// the LEDs are set here instead of through SetLedColour. A release only clears m_pressed.
        /// </summary>
        protected override void HandleSwitchEvent(
            EventSwitchAssignerFunction assignerFunction,
            SwitchValueEventArgs args)
        {
            switch (args.SwitchValue)
            {
                case SwitchEventType.Press:
                    m_pressed = true; 

                    switch (TestMode)
                    {
                        case TileTestModeType.Interactive:
                            // The encoder counts as on only at step n, the step where it shows
                            // white.
                            m_on = m_itemNumber == m_numExtraLeds;
                            // Steps 0 to n-1 light only the matching extra LED, with the encoder
                            // LED off.
                            if (m_itemNumber < m_numExtraLeds)
                            {
                                ApplyOff();
                                for (var i = 0; i < m_extraLedsList.Count; ++i)
                                {
                                    m_extraLedsList[i].SetLedState(i == m_itemNumber);
                                }
                            }
                            else
                            {
                                // Step n shows white on the encoder; step n+1 turns everything
                                // off.
                                ApplyWhiteOrOff(m_itemNumber == m_numExtraLeds);
                                foreach (var led in m_extraLedsList)
                                {
                                    led.SetLedState(false);
                                }
                            }
                            break;

                        case TileTestModeType.WhackAMole:
                            // In whack-a-mole each press puts out the next light in the same
                            // order, extra LEDs first and then the encoder LED.
                            if (m_itemNumber < m_numExtraLeds)
                            {
                                m_extraLedsList[m_itemNumber].SetLedState(false);
                            }
                            else if (m_itemNumber == m_numExtraLeds)
                            {
                                ApplyOff();
                            }
                            break;
                    }

                    m_itemNumber++;
                    // The cycle has n+2 steps. With 2 extra LEDs the steps are: 0 lights LED1, 1
                    // lights LED2, 2 shows white, 3 turns everything off, and then the cycle
                    // returns to 0.
                    if (m_itemNumber > (m_numExtraLeds + 1))
                    {
                        m_itemNumber = 0;
                    }
                    break;

                case SwitchEventType.Release:
                    m_pressed = false;
                    break;
            }
        }

        public override void UpdateSoakColour(LedColourType colour)
        {
            base.UpdateSoakColour(colour);
            foreach (var led in m_extraLedsList)
            {
                led.UpdateSoakColour(colour);
            }
        }
    }
}
