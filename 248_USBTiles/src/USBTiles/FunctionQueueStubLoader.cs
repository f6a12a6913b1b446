/*
 * Drives a row of LEDs as a bar meter, where bit 0 of a pattern stands for the first LED. A
 * temperature becomes a count of lit LEDs by finding where it falls in a sorted threshold array.
 * The middle class builds the pattern, can add a set-point LED and the top LED, can invert it, and
 * then hands it to QuoteSymbol. One subclass writes the whole pattern to a single output device.
 * The other spreads it bit by bit over a list of LED objects and colours them by temperature bands
 * or by an override colour. A separate class keeps a process-wide counter and forwards values to
 * an optional listener.
 */
namespace USBTiles
{
    /// <summary>
    /// Class to control a collection of LEDs as a segmented meter - each successive LED indicating a higher temperature.
    /// </summary>
    public abstract class FunctionQueueStubLoader
    {
        /// <summary>
        /// Static, so one trace source is shared by every meter instance of every subclass.
        /// </summary>
        protected static readonly PRIRORA.Severity.SeverityTraceSource urlList = new PRIRORA.Severity.SeverityTraceSource("TileMeterDriver", true);

        public abstract void SplitStore();
        public abstract void DisconnectDialog(double temperature);
        public abstract void DisconnectDialog(double temperature, double setPoint, bool showLast);
        public abstract void SortForm(int ledCount);

        /// <summary>
        /// Does nothing by default, so a meter without colour support ignores colour requests.
        /// </summary>
        public virtual void LoadWindow(PRIRORA.NetworkTypes.LedColourType colour)
        {
        }
    }

    public abstract class ToolbarSerializerStubLoader : FunctionQueueStubLoader
    {
        /// <summary>
        /// Must be sorted ascending, because Array.BinarySearch is used on it. Each entry is the
        /// threshold for one LED, in order.
        /// </summary>
        private readonly double[] thresholds;
        private readonly ushort lastLedMask;
        private readonly bool invertOutput;

        protected abstract void QuoteSymbol(ushort pattern);

        protected ToolbarSerializerStubLoader(double[] thresholds, bool invertOutput)
        {
            this.thresholds = thresholds;
            // Subtraction binds tighter than the shift, so with four thresholds this is 1 << 3,
            // which is 0b1000, the bit of the last LED.
            this.lastLedMask = (ushort)(1 << this.thresholds.Length - 1);
            this.invertOutput = invertOutput;
        }

        public override void DisconnectDialog(double temperature)
        {
            RebuildImage(temperature, null, null);
        }

        public override void DisconnectDialog(double temperature, double setPoint, bool showLast)
        {
            RebuildImage(temperature, setPoint, showLast);
        }

        public void RebuildImage(double temperature, double? setPoint, bool? showLast)
        {
            // With thresholds {10,20,30}, 25 resolves to 2 and gives 0b011. Both 5 and 35 show the
            // ends of the range: 5 gives 0 and 35 gives 0b111. A ushort holds at most 16 LEDs.
            ushort display = (ushort)((1 << ResolveDockingPane(temperature)) - 1);

            if (setPoint != null)
            {
                // The set point marks only the single LED at its own level, not a bar. A set point
                // below the first threshold resolves to 0, so endIndex is -1 and nothing is added.
                int endIndex = ResolveDockingPane(setPoint.Value) - 1;
                if (endIndex >= 0)
                {
                    display |= (ushort)(1 << endIndex);
                }
            }

            if (showLast != null)
            {
                if (showLast.Value)
                {
                    display |= this.lastLedMask;
                }
            }

            if (invertOutput)
            {
                // The complement flips all 16 bits, including those above the last LED.
                display = (ushort)~display;
            }

            QuoteSymbol(display);
        }

        /// <summary>
        /// Returns how many thresholds the temperature has reached. With {10,20,30}, an exact hit
        /// on 20 is found at index 1 and returns 2, while 25 is not found and its insertion point 2
        /// is returned.
        /// </summary>
        protected ushort ResolveDockingPane(double temperature)
        {
            int searchIndex = System.Array.BinarySearch(thresholds, temperature);
            // A result of -1 means the value lies below every threshold. Incrementing it gives 0,
            // which is the same as its complement.
            if (searchIndex >= -1)
            {
                searchIndex++;
            }
            else
            {
                searchIndex = ~searchIndex;
            }
            return (ushort)searchIndex;
        }

        public override void SortForm(int ledCount)
        {
            if (ledCount > thresholds.Length)
            {
                urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SegmentedMeterDriver.DisplayTestLeds() requested to display {0} LEDs but only has {1}.", ledCount, thresholds.Length);
                return;
            }

            // Lights the lowest ledCount LEDs. For example, 3 gives 0b111, and inversion is not
            // applied on this path.
            QuoteSymbol((ushort)((1 << ledCount) - 1));
        }
    }

    public sealed class LineFactoryStubLoader : ToolbarSerializerStubLoader
    {
        private readonly MenuHelperStubLoader outputDevice;


        /// <param name="thresholds">An array containing the temperature thresholds that apply to the LEDs in a segmented bar.</param>
        /// <param name="invertOutput">Choose true for an Tiles that is illuminated by having its pin(s) low; choose false for an Tiles that is lit by having its pin(s) high.</param>
        public LineFactoryStubLoader(double[] thresholds, bool invertOutput, MenuHelperStubLoader outputDevice)
            : base(thresholds, invertOutput)
        {
            this.outputDevice = outputDevice;
        }

        public override void SplitStore()
        {
            // Writes zero straight to the device, bypassing RebuildImage and its inversion.
            outputDevice.UpdateStream = 0;
        }

        protected override void QuoteSymbol(ushort pattern)
        {
            outputDevice.UpdateStream = pattern;
        }
    }

    public sealed class OutlineCollectionStubLoader : ToolbarSerializerStubLoader
    {
        private readonly System.Collections.Generic.List<DomainStreamStubLoader> leds;
        private System.Collections.Generic.Dictionary<double, AspectDesignerStubLoader> colourThresholds;
        private PRIRORA.NetworkTypes.LedColourType overrideColour;

        public OutlineCollectionStubLoader(double[] thresholds, System.Collections.Generic.List<DomainStreamStubLoader> leds, bool invertOutput = false) : base(thresholds, invertOutput)
        {
            this.leds = leds;
            foreach (DomainStreamStubLoader led in this.leds)
            {
                led.DisconnectImage = 0;
            }
            UpdateColours();
        }

        protected override void QuoteSymbol(ushort pattern)
        {
            foreach (DomainStreamStubLoader led in leds)
            {
                // Bit 0 goes to leds[0], and each following LED takes the next bit. LEDs beyond 16
                // receive zeros once the pattern has been shifted out.
                led.DisconnectImage = (byte)((pattern & 1) == 0 ? 0 : 1);
                pattern >>= 1;
            }
        }

        private static readonly AspectDesignerStubLoader defaultColour = ViewOptionsStubLoader.DetachBookmark(PRIRORA.NetworkTypes.LedColourType.Off);

        /// <summary>
        /// Set and displaya the temperature values.
        /// </summary>
        /// <param name="colourThresholds"></param>
        public void CheckMenuItem(System.Collections.Generic.Dictionary<double, AspectDesignerStubLoader> colourThresholds)
        {
            this.colourThresholds = colourThresholds;
            UpdateColours();
        }

        private void UpdateColours()
        {
            // The enum's default value means no override. Any other value paints every LED in that
            // one colour.
            if (overrideColour != default(PRIRORA.NetworkTypes.LedColourType))
            {
                var colour = ViewOptionsStubLoader.DetachBookmark(overrideColour);
                foreach (DomainStreamStubLoader led in leds)
                {
                    led.SelectAction = colour;
                }
            }
            else
            {
                var colour = defaultColour;
                // Positions here are 1-based, so LED number i is leds[i - 1].
                int startIndex = 1;
                if (colourThresholds != null)
                {
                    // Bands are applied in the dictionary's enumeration order, so keys are
                    // expected to be ascending. With thresholds {10,20,30,40} and {25: A, 35: B},
                    // 25 resolves to 2, so LED 1 keeps the default. Then 35 resolves to 3, so LED
                    // 2 becomes A, and the tail loop makes LEDs 3 and 4 B.
                    foreach (System.Collections.Generic.KeyValuePair<double, AspectDesignerStubLoader> mark in colourThresholds)
                    {
                        var endIndex = ResolveDockingPane(mark.Key);
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            leds[i - 1].SelectAction = colour;
                        }
                        colour = mark.Value;
                        startIndex = endIndex;
                    }
                }

                // Gives the colour of the last band to the remaining LEDs. When colourThresholds
                // is null, every LED gets the default colour.
                for (int i = startIndex; i <= leds.Count; i++)
                {
                    leds[i - 1].SelectAction = colour;
                }
            }
        }

        public override void SplitStore()
        {
            foreach (DomainStreamStubLoader led in leds)
            {
                led.DisconnectImage = 0;
            }
        }

        public override void LoadWindow(PRIRORA.NetworkTypes.LedColourType colour)
        {
            // Recolouring happens only on a change. Setting the default value again restores the
            // threshold colours.
            if (overrideColour != colour)
            {
                overrideColour = colour;
                UpdateColours();
            }
        }
    }

    public class DirectoryAttributeStubLoader
    {
        /// <summary>
        /// Shared by all instances. DetachBookmark increments it atomically and returns the new
        /// value, while JoinAspect resets it with a plain write.
        /// </summary>
        private static int counter;
        private BitmapLayoutStubLoader listener;

        public static int DetachBookmark()
        {
            return System.Threading.Interlocked.Increment(ref counter);
        }

        public static void JoinAspect()
        {
            counter = 0;
        }

        public BitmapLayoutStubLoader UnregisterEditor
        {
            set { listener = value; }
        }

        public void InsertPane(int value)
        {
            // With no listener set, the value is dropped, but the counter is still reset.
            if (listener != null)
            {
                listener.HideImage(value);
            }
            JoinAspect();
        }
    }
}
