/*
 * Maps LED colour and backlight enums to Rgb values by table lookup, and defines an abstract tile
 * LED that caches its main colour, alternate colour and LED mode. Each setter takes the output's
 * lock, compares the new value with the cached one and calls the matching abstract Send method
 * only when it changes, so subclasses decide how the value reaches the tile. Resend pushes all
 * three cached values regardless of change, and SetLedValueFromLedStatus turns an LedStatus into
 * one of the four mode constants.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Extension methods to return RGB values from Highlight enum
    /// </summary>
    public static class RgbLedColours
    {
        /// <summary>
        /// Indexed directly by the byte value of LedColourType, so entry order must line up with
        /// the enum values, and an index past the last entry throws IndexOutOfRangeException.
        /// </summary>
        private static readonly Rgb[] s_HighlightSet =
        {
         new Rgb(0, 0, 0), // Off
         new Rgb(15, 15, 15), // White
         new Rgb(15, 0, 0), // Red
         new Rgb(0, 15, 0), // Pass
         new Rgb(0, 0, 15), // Option
         new Rgb(0, 15, 15), // Cyan
         new Rgb(15, 0, 15), // Magenta
         new Rgb(15, 14, 0), // Yellow
         new Rgb(15, 3, 0), // Dark Orange
         new Rgb(3, 0, 15), // Indigo
         new Rgb(4, 15, 1), // S!Safe
         new Rgb(15, 2, 4), // Rose
         new Rgb(2, 3, 15), // Azure
         new Rgb(0, 0, 0), // Undefined - Will be overridden by most calls and should be black by default anyway
      };

        /// <summary>
        /// Indexed by the int value of BacklightColour; every entry except the first uses channel
        /// level 1, the lowest non-zero level.
        /// </summary>
        private static readonly Rgb[] s_BackLightSet = new[]
        {
         new Rgb(0, 0, 0), // Off
         new Rgb(1, 1, 1), // brightness 1
         new Rgb(1, 0, 0), // brightness 1
         new Rgb(0, 1, 0), // brightness 1
         new Rgb(0, 0, 1), // brightness 1
         new Rgb(0, 1, 1), // brightness 1
         new Rgb(1, 0, 1), // brightness 1
         new Rgb(1, 1, 0) // brightness 1
      };



        public static Rgb ToTileRgb(this LedColourType colour)
        {
            // Every call returns the same shared Rgb instance, so changing its channels alters
            // that colour for all later lookups.
            return s_HighlightSet[(byte)colour];
        }

        public static Rgb ToTileRgb(this BacklightColour backlightColour)
        {
            return s_BackLightSet[(int)backlightColour];
        }
    }

    /// <summary>
    /// Base class for tile LEDs
    /// </summary>
    public abstract class RgbLed : TileOutput
    {
        public const byte RGB_LED_OFF = 0;
        public const byte RGB_LED_ON = 1;
        public const byte RGB_LED_FLASH = 2;
        public const byte RGB_LED_FLASH_FAST = 3;

        /// <summary>
        /// Both colours start at the LedClear table entry, so a first assignment with the same
        /// packed value sends nothing.
        /// </summary>
        private Rgb m_MainColour = RgbLedColours.ToTileRgb(LedColourType.LedClear);
        private Rgb m_AltColour = RgbLedColours.ToTileRgb(LedColourType.LedClear);
        /// <summary>
        /// Starts at 0, which equals RGB_LED_OFF, so an initial Off request sends nothing.
        /// </summary>
        private byte m_LedValue = 0;
        private RgbLedAssignerOutputHandler m_AssignerOutputHandler;

        protected abstract void SendLedValue();
        protected abstract void SendAltColour();
        protected abstract void SendMainColour();
        protected abstract void SendMainColourTransition();

        protected RgbLed(Tile tile, int num) : base(tile, num) { }

        public RgbLedAssignerOutputHandler AssignerOutputHandler
        {
            get
            {
                return m_AssignerOutputHandler;
            }
            set
            {
                m_AssignerOutputHandler = value;
            }
        }

        public Rgb MainColour
        {
            get
            {
                return m_MainColour;
            }
            set
            {
                lock (m_lockObject)
                {
                    // Null is ignored, and the comparison uses packed values, so a different Rgb
                    // instance with identical low nibbles triggers no send.
                    if (value != null && value.GetBitValue() != m_MainColour.GetBitValue())
                    {
                        m_MainColour = value;
                        SendMainColour();
                    }
                }
            }
        }

        public Rgb AltColour
        {
            get
            {
                return m_AltColour;
            }
            set
            {
                lock (m_lockObject)
                {
                    if (value != null && value.GetBitValue() != m_AltColour.GetBitValue())
                    {
                        m_AltColour = value;
                        SendAltColour();
                    }
                }
            }
        }

        public byte LedValue
        {
            get
            {
                return m_LedValue;
            }
            set
            {
                lock (m_lockObject)
                {
                    if (value != m_LedValue)
                    {
                        m_LedValue = value;
                        SendLedValue();
                    }
                }
            }
        }

        public override void Resend()
        {
            // All three are sent unconditionally under the same lock the property setters take, so
            // no setter can interleave with this sequence.
            lock (m_lockObject)
            {
                SendMainColour();
                SendAltColour();
                SendLedValue();
            }
        }

        public void SetLedValueFromLedStatus(LedStatus status)
        {
            // Statuses other than the four listed leave LedValue unchanged, and each listed one
            // goes through the LedValue setter, so repeating the current mode sends nothing.
            switch (status)
            {
                case LedStatus.On:
                    LedValue = RGB_LED_ON;
                    break;
                case LedStatus.Off:
                    LedValue = RGB_LED_OFF;
                    break;
                case LedStatus.Flash:
                    LedValue = RGB_LED_FLASH;
                    break;
                case LedStatus.FlashFast:
                    LedValue = RGB_LED_FLASH_FAST;
                    break;
            }
        }
    }
}
