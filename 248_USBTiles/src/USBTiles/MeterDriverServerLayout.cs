using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace USBTiles
{
    /// <summary>
    ///     Common base meter driver.
    /// </summary>
    public abstract class EditorInvokerServerLayout
    {
        /// <summary>
        ///     Standard issue trace source.
        /// </summary>
        protected static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("TileMeterDriver", true);

        /// <summary>
        ///     Sets a colour for the meter; ignored by default.
        /// </summary>
        public virtual void ExitActivator(LedColourType colour) { }

        /// <summary>
        ///     Must be called before any other <see cref="GenerateDockingPane(double)" /> method.
        /// </summary>
        public abstract void UncheckMethod();

        /// <summary>
        ///     Lights a meter Led.
        /// </summary>
        /// <param name="position">0 to 5 inclusive, 0=A ... 5=F</param>
        public abstract void GenerateDockingPane(double position);

        /// <summary>
        ///     Lights two meter LEDs.
        /// </summary>
        /// <param name="position">0 to 5 inclusive, 0=A ... 5=F</param>
        /// <param name="idlePosition">0 to 5 inclusive, 0=A ... 5=F</param>
        /// <param name="showTop">If true, also light the top LED.</param>
        public abstract void GenerateDockingPane(double position, double idlePosition, bool showTop);

        /// <summary>
        ///     Lights n meter LEDs.
        /// </summary>
        /// <param name="count">the number of LEDs to light 0 to Max LEDs inclusive</param>
        public abstract void DisableWindow(int count);
    }

    /// <summary>
    ///     Implemented by meter drivers that must set the meters display directly.
    /// </summary>
    public abstract class FunctionTreeServerLayout : EditorInvokerServerLayout
    {
        /// <summary>
        ///     Sets the display.
        /// </summary>
        /// <param name="pattern">Bit pattern to display where bit 0 controls display position 1 ... bit n-1 controls display position n.</param>
        protected abstract void SortReference(ushort pattern);

        /// <summary>
        ///     Constructor to set up <see cref="positions" /> (see <see cref="AttachNode" />) and <see cref="invert" />.
        /// </summary>
        /// <param name="positions">Must be sorted into ascending order.</param>
        /// <param name="invert">invert display</param>
        protected FunctionTreeServerLayout(double[] positions, bool invert)
        {
            // Positions must stay in ascending order, because AttachNode uses a binary search on
            // this array.
            this.positions = positions;
            // This is the bit of the highest position. With six positions it is 1 << 5 = 0x20. A
            // ushort holds at most 16 positions.
            topLedMask = (ushort) (1 << (this.positions.Length - 1));
            this.invert = invert;
        }

        /// <summary>
        ///     Lights a meter Led.
        /// </summary>
        /// <param name="position">0 to 5 inclusive, 0=A ... 5=F</param>
        public override void GenerateDockingPane(double position)
        {
            // Passing null for the idle and top values lights only the bar up to position.
            CleanAddin(position, null, null);
        }

        /// <summary>
        ///     Lights two meter LEDs.
        /// </summary>
        /// <param name="position">0 to 5 inclusive, 0=A ... 5=F</param>
        /// <param name="idlePosition">0 to 5 inclusive, 0=A ... 5=F</param>
        /// <param name="showTop">If true, also light the top LED.</param>
        public override void GenerateDockingPane(double position, double idlePosition, bool showTop)
        {
            CleanAddin(position, idlePosition, showTop);
        }

        /// <summary>
        ///     <para>
        ///         Lights all LEDs up to <paramref name="position" />, the LED at <paramref name="idlePosition" />
        ///         if given, and the top LED if <paramref name="showTop" /> is true.
        ///     </para>
        /// </summary>
        /// <param name="position">the 'active' LED</param>
        /// <param name="idlePosition">the 'idle' LED</param>
        /// <param name="showTop">see description</param>
        public void CleanAddin(double position, double? idlePosition, bool? showTop)
        {
            // Setting the lowest n bits lights LEDs 1..n. When AttachNode returns 3, this gives (1
            // << 3) - 1 = 0b111. When it returns 0, no LED is lit.
            ushort pattern = (ushort) ((1 << AttachNode(position)) - 1);

            if (idlePosition != null)
            {
                // AttachNode counts LEDs, so subtracting 1 gives the bit of that single LED. An
                // idle value below the first position gives -1 and lights nothing.
                int index = AttachNode(idlePosition.Value) - 1;
                if (index >= 0)
                {
                    pattern |= (ushort) (1 << index);
                }
            }

            // When showTop is null it acts the same as false.
            if (showTop != null && showTop.Value)
            {
                pattern |= this.topLedMask;
            }

            if (invert)
            {
                // All 16 bits are flipped, including bits above the last position. Each
                // SortReference implementation decides how many of those bits it uses.
                pattern = (ushort) ~pattern;
            }

            SortReference(pattern);
        }

        /// <summary>
        ///     Convert a required meter position into a display pattern.
        /// </summary>
        /// <param name="position">Position in meter where meter A = 0.0 ... F = 5.0 .</param>
        /// <returns>1 for meter A ... 6 for meter F</returns>
        protected ushort AttachNode(double position)
        {
            // BinarySearch returns the index of an exact match, or else the bitwise complement of
            // the insertion point. The result is always the number of positions at or below the
            // value.
            int index = Array.BinarySearch(this.positions, position);

            // A result of -1 means the value is below every position. That case falls through to
            // the increment and gives 0. With positions 0..5, a value of -0.5 returns 0.
            if (index < -1)
            {
                // For a value between two positions, the insertion point is the count of positions
                // below it. With positions 0..5, a value of 2.5 gives ~(-4) = 3. A value of 6.0
                // gives 6.
                index = ~index;
            }
            else
            {
                // For an exact match, the count includes the matched position. With positions
                // 0..5, a value of 2.0 at index 2 returns 3.
                ++index;
            }

            return (ushort) index;
        }

        /// <summary>
        ///     Display the first n LEDs.
        /// </summary>
        /// <param name="count">number of LEDs lit</param>
        public override void DisableWindow(int count)
        {
            // A count equal to the number of positions lights every LED. A larger count is only
            // logged, and the display is left as it was.
            if (count <= this.positions.Length)
            {
                SortReference((ushort) ((1 << count) - 1));
            }
            else
            {
                nextPropStore.TraceEvent(TraceEventType.Error, 0, "SegmentedMeterDriver.DisplayTestLeds() requested to display {0} LEDs but only has {1}.", count, this.positions.Length);
            }
        }

        #region Definition

        /// <summary>
        ///     Set of positions, e.g. 0, 1, 2, 3, 4, 5.
        /// </summary>
        private readonly double[] positions;

        /// <summary>
        ///     Bit controlling the top position.
        /// </summary>
        private readonly ushort topLedMask;

        /// <summary>
        ///     True to invert the display.
        /// </summary>
        private readonly bool invert;

        #endregion
    }

    /// <summary>
    ///     Meter shown on a display rather than on hardware LEDs.
    /// </summary>
    public sealed class ConnectionContextServerLayout : FunctionTreeServerLayout
    {
        /// <summary>
        ///     Creates a new instance of meter.
        /// </summary>
        /// <param name="positions">positions of the meter</param>
        /// <param name="invert">invert display</param>
        /// <param name="display">display that shows the pattern</param>
        public ConnectionContextServerLayout(double[] positions, bool invert, FormEditorServerLayout display)
            : base(positions, invert)
        {
            this.display = display;
        }

        /// <summary>
        ///     Display no LEDs.
        /// </summary>
        public override void UncheckMethod()
        {
            // Setting 0 clears every bit, so nothing is shown whatever the inversion setting.
            display.BuildDomain = 0;
        }

        /// <summary>
        ///     Display LEDs where bit positions set to 1 are displayed.
        /// </summary>
        /// <param name="pattern">display where bits mean display.</param>
        protected override void SortReference(ushort pattern)
        {
            // meter requested to be displayed, so display fast (immediately)
            display.BuildDomain = pattern;
        }

        #region Definition

        /// <summary>
        ///     Display that shows the pattern.
        /// </summary>
        private readonly FormEditorServerLayout display;
        #endregion
    }

    /// <summary>
    ///     LEDs controlled by actual hardware.
    /// </summary>
    public sealed class FunctionServerLayout : FunctionTreeServerLayout
    {
        /// <summary>
        ///     Access to LEDs.
        /// </summary>
        private readonly List<LineLoaderServerLayout> leds;

        /// <summary>
        ///     Allow colours to change at different positions.
        /// </summary>
        /// <remarks>
        ///     Key is position at which the colour given by the value starts.
        ///     Positions before the first key use <see cref="defaultColour" />.
        /// </remarks>
        private Dictionary<double, ReferenceContextServerLayout> colourChanges;

        /// <summary>
        ///     Colour used for all LEDs unless it is the default value.
        /// </summary>
        private LedColourType colourOverride;

        /// <summary>
        ///     Creates a meter on hardware LEDs, all turned off.
        /// </summary>
        /// <param name="positions">Positions where LEDs are actually present.</param>
        /// <param name="leds">LED states</param>
        /// <param name="invert">invert display</param>
        public FunctionServerLayout(double[] positions, List<LineLoaderServerLayout> leds, bool invert = false)
            : base(positions, invert)
        {
            this.leds = leds;

            // Every LED starts off before its colour is set.
            foreach (var led in this.leds)
            {
                led.RegisterQueue = 0;
            }

            ApplyColours();
        }

        /// <summary>
        ///     Default colour of the meters.
        /// </summary>
        private static readonly ReferenceContextServerLayout defaultColour = DiskStreamServerLayout.SearchPartition(LedColourType.NumColours);

        /// <summary>
        ///     Specify colours for the meters by position.
        /// </summary>
        /// <param name="colourChanges">key is position to change, value is colour from that position</param>
        public void InsertSymbol(Dictionary<double, ReferenceContextServerLayout> colourChanges)
        {
            this.colourChanges = colourChanges;
            ApplyColours();
        }

        /// <summary>
        ///     Set hardware.
        /// </summary>
        private void ApplyColours()
        {
            // The default LedColourType means no override, so the per-position colours apply.
            if (colourOverride != default(LedColourType))
            {
                ReferenceContextServerLayout colour = DiskStreamServerLayout.SearchPartition(colourOverride);
                foreach (var led in leds)
                {
                    led.SaveAssembly = colour;
                }
            }
            else
            {
                ReferenceContextServerLayout colour = defaultColour;
                // LED numbers here are 1-based, matching AttachNode. LED i is leds[i - 1].
                int first = 1;

                if (colourChanges != null)
                {
                    // Each key closes off the run of LEDs that still use the previous colour. The
                    // runs come out right only when the entries are visited in ascending key
                    // order.
                    foreach (var change in colourChanges)
                    {
                        var end = AttachNode(change.Key);

                        // This covers LEDs first..end-1, the ones below the change position. With
                        // a change at 2.0 on positions 0..5, end is 3. LEDs 1 and 2 keep the
                        // earlier colour, and LED 3 onward takes the new one.
                        for (int i = first; i < end; ++i)
                        {
                            leds[i - 1].SaveAssembly = colour;
                        }

                        colour = change.Value;
                        first = end;
                    }
                }

                // Whatever LEDs remain above the last change, or all of them when there are no
                // changes, take the last colour.
                for (int i = first; i <= leds.Count; ++i)
                {
                    leds[i - 1].SaveAssembly = colour;
                }
            }
        }

        /// <summary>
        ///     Turn off all LEDs.
        /// </summary>
        public override void UncheckMethod()
        {
            foreach (var led in leds)
            {
                led.RegisterQueue = 0;
            }
        }

        /// <summary>
        ///     Handle request to set one colour where another was in effect.
        /// </summary>
        /// <param name="colour">new colour</param>
        public override void ExitActivator(LedColourType colour)
        {
            // ApplyColours runs only when the colour actually changes. Passing the default colour
            // removes the override and brings back the per-position colours.
            if (colourOverride != colour)
            {
                colourOverride = colour;
                ApplyColours();
            }
        }

        /// <summary>
        ///     Set LEDs on as given by set bit positions in <paramref name="pattern" />, that is, position 0 controls meter 1 .. position 5 controls meter 6.
        /// </summary>
        /// <param name="pattern">bits 0..5 set for meter 1.. 6</param>
        protected override void SortReference(ushort pattern)
        {
            // meter requested to be displayed, so display fast (immediately)
            foreach (var led in leds)
            {
                // Bit 0 goes to the first LED in the list. Each shift brings the next bit down.
                // Bits beyond the number of LEDs are ignored.
                led.RegisterQueue = (byte) (((pattern & 1) == 0) ? 0 : 1);
                pattern >>= 1;
            }
        }
    }

    /// <summary>
    ///     Used to order commands sent to meters.
    /// </summary>
    public class AddinQueueServerLayout
    {
        /// <summary>
        ///     Act as thread safe counter.
        /// </summary>
        private static int lastId;

        /// <summary>
        ///     Receiver of removed ids.
        /// </summary>
        private StubTypeServerLayout stub;

        /// <summary>
        ///     Always increments.
        /// </summary>
        /// <returns>id which is usually scaled down from 32 bits in hardware protocol.</returns>
        public static int SearchPartition()
        {
            // Interlocked keeps ids unique and increasing when several threads call this at once.
            // The first id after a reset is 1.
            return Interlocked.Increment(ref lastId);
        }

        /// <summary>
        ///     Resets the id counter.
        /// </summary>
        public static void DeployIcon()
        {
            lastId = 0;
        }

        /// <summary>
        ///     Receiver of removed ids.
        /// </summary>
        public StubTypeServerLayout PrintStub
        {
            set { stub = value; }
        }

        /// <summary>
        ///     Remove id from queue
        /// </summary>
        /// <param name="id">Id to remove</param>
        public void DisconnectAspect(int id)
        {
            // The receiver is told about the id before the counter is reset. With no receiver set,
            // only the reset happens.
            if (stub != null)
                stub.PrintWindow(id);
            // Removing any id restarts the counter, so the next SearchPartition returns 1.
            DeployIcon();
        }
    }
}
