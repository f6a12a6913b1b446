/*
 * Packs three 4-bit channel values into a 16-bit code whose top nibble is fixed at 0xF000, and
 * supplies fixed palettes of these values for LED colours and backlight colours. The constructor
 * and every property setter call UpdateCode, so SplitStore returns a code that matches the current
 * fields. ViewOptionsStubLoader's extension methods index the palettes by the enum's integer
 * value, so each enum's order must match its array's order.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class AspectDesignerStubLoader
    {
        /// <summary>
        /// Always ORed into the top four bits of the code, so every code falls in 0xF000–0xFFFF.
        /// </summary>
        public const ushort urlList = 0xF000;

        private byte lowNibble;
        private byte midNibble;
        private byte highNibble;
        private ushort code;

        public AspectDesignerStubLoader(byte low, byte mid, byte high)
        {
            lowNibble = low;
            midNibble = mid;
            highNibble = high;
            UpdateCode();
        }

        public byte InsertPane
        {
            get => lowNibble;
            set { lowNibble = value; UpdateCode(); }
        }

        public byte LoadControl
        {
            get => midNibble;
            set { midNibble = value; UpdateCode(); }
        }

        public byte QuoteOptions
        {
            get => highNibble;
            set { highNibble = value; UpdateCode(); }
        }

        private void UpdateCode()
        {
            // Each input keeps only its low four bits, so an input of 0x1F counts as 0x0F.
            // Example: high 0x0F, mid 0x0E and low 0x00 give 0xF000 | 0x0F00 | 0x00E0 | 0x0 =
            // 0xFFE0. The & binds tighter than |, so the last term masks low before it is ORed in.
            code = (ushort)(urlList
                | ((highNibble & 0x0F) << 8)
                | ((midNibble & 0x0F) << 4)
                | lowNibble & 0x0F);
        }

        public ushort SplitStore() => code;
    }

    public static class ViewOptionsStubLoader
    {
        /// <summary>
        /// Thirteen entries, so valid LedColourType values are 0–12. The constructor takes (low,
        /// mid, high), so the first byte of each entry fills the lowest nibble.
        /// </summary>
        private static readonly AspectDesignerStubLoader[] ledColours =
        {
            new AspectDesignerStubLoader(0x00, 0x00, 0x00), new AspectDesignerStubLoader(0x0F, 0x0F, 0x0F),
            new AspectDesignerStubLoader(0x0F, 0x00, 0x00), new AspectDesignerStubLoader(0x00, 0x0F, 0x00),
            new AspectDesignerStubLoader(0x00, 0x00, 0x0F), new AspectDesignerStubLoader(0x00, 0x0F, 0x0F),
            new AspectDesignerStubLoader(0x0F, 0x00, 0x0F), new AspectDesignerStubLoader(0x0F, 0x0E, 0x00),
            new AspectDesignerStubLoader(0x0F, 0x03, 0x00), new AspectDesignerStubLoader(0x03, 0x00, 0x0F),
            new AspectDesignerStubLoader(0x04, 0x0F, 0x01), new AspectDesignerStubLoader(0x0F, 0x02, 0x04),
            new AspectDesignerStubLoader(0x02, 0x03, 0x0F)
        };
        /// <summary>
        /// Eight entries whose channels are only 0 or 1, indexed by BacklightColour values 0–7.
        /// </summary>
        private static readonly AspectDesignerStubLoader[] backlightColours =
        {
            new AspectDesignerStubLoader(0x00, 0x00, 0x00), new AspectDesignerStubLoader(0x01, 0x01, 0x01),
            new AspectDesignerStubLoader(0x01, 0x00, 0x00), new AspectDesignerStubLoader(0x00, 0x01, 0x00),
            new AspectDesignerStubLoader(0x00, 0x00, 0x01), new AspectDesignerStubLoader(0x00, 0x01, 0x01),
            new AspectDesignerStubLoader(0x01, 0x00, 0x01), new AspectDesignerStubLoader(0x01, 0x01, 0x00)
        };

        /// <summary>
        /// Returns the same shared palette instance on every call, so a setter used on the result
        /// changes that entry for all later lookups. A value outside the array range throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static AspectDesignerStubLoader DetachBookmark(this LedColourType colour) 
            => ledColours[(int)colour];

        public static AspectDesignerStubLoader DetachBookmark(this BacklightColour colour) 
            => backlightColours[(int)colour];
    }
}
