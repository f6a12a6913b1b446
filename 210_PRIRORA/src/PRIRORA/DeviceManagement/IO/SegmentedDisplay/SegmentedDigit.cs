/*
 * Drives one seven-segment digit plus decimal point, built from eight TileLeds keyed by segment.
 * The constructor stores each LED under its Segment and gives all of them one main brightness;
 * after that, display works only through each LED's LedStatus. DisplayCharacter looks up in a
 * static table which segments a character lights and switches every segment on or off,
 * DisplaySegmentCount lights the first N segments, and TurnOff clears them all. Because each
 * TileLed setter sends only on change, showing the same character again sends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.IO.SegmentedDisplay
{
    public class SegmentedDigit
    {
        /// <summary>
        /// Keys for the segment dictionary. The enum's declared order plays no part in display;
        /// DisplaySegmentCount follows the constructor's insertion order instead.
        /// </summary>
        public enum Segment
        {
            Top,
            LeftTop,
            RightTop,
            Middle,
            LeftBottom,
            RightBottom,
            Bottom,
            DecimalPoint
        }

        readonly Dictionary<Segment, TileLed> segments = new Dictionary<Segment, TileLed>();

        /// <summary>
        /// The parameters run clockwise from the top, then the middle and the decimal point. The
        /// brightness goes through each LED's clamping setter, so a value outside 0 to 100 ends up
        /// at the nearer limit.
        /// </summary>
        public SegmentedDigit(TileLed top, TileLed rightTop, TileLed rightBottom,
            TileLed bottom, TileLed leftBottom, TileLed leftTop, TileLed middle,
            TileLed decimalPoint, double ledBrightnessPercentage = 100)
        {
            // Indexer assignment stores each LED under its key; passing the same TileLed for two
            // parameters leaves it under both keys, so the status written to it last wins.
            this.segments[Segment.Top] = top;
            this.segments[Segment.RightTop] = rightTop;
            this.segments[Segment.RightBottom] = rightBottom;
            this.segments[Segment.Bottom] = bottom;
            this.segments[Segment.LeftBottom] = leftBottom;
            this.segments[Segment.LeftTop] = leftTop;
            this.segments[Segment.Middle] = middle;
            this.segments[Segment.DecimalPoint] = decimalPoint;

            foreach (var segment in this.segments.Values)
            {
                segment.MainBrightnessPercentage = ledBrightnessPercentage;
            }
        }

        public int GetNumberOfSegments()
        {
            return segments.Count;
        }

        /// <summary>
        /// Shared empty set returned for characters with no table entry. It and the table's sets
        /// are static and shared by every digit, so callers must only read them.
        /// </summary>
        static HashSet<Segment> noSegments = new HashSet<Segment>();
        /// <summary>
        /// Only space, minus, the digits 0 to 9 and uppercase L and S are defined. Lookups are
        /// case-sensitive, so lowercase letters fall through to noSegments and show blank. No entry
        /// contains DecimalPoint, so the point lights only through showDecimalPoint.
        /// </summary>
        static Dictionary<char, HashSet<Segment>> characterSegments = 
            new Dictionary<char, HashSet<Segment>>
                {
                    {' ', new HashSet<Segment>()},
                    {'-', new HashSet<Segment> {Segment.Middle}},
                    {
                        '0',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.LeftTop,
                                Segment.RightTop,
                                Segment.LeftBottom,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {
                        '1', new HashSet<Segment> {Segment.RightTop, Segment.RightBottom}
                    },
                    {
                        '2',
                        new HashSet<Segment>
                            {Segment.Top, Segment.RightTop, Segment.Middle, Segment.LeftBottom, Segment.Bottom}
                    },
                    {
                        '3',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.RightTop,
                                Segment.Middle,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {
                        '4',
                        new HashSet<Segment>
                            {Segment.LeftTop, Segment.RightTop, Segment.Middle, Segment.RightBottom}
                    },
                    {
                        '5',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.LeftTop,
                                Segment.Middle,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {
                        '6',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.LeftTop,
                                Segment.Middle,
                                Segment.LeftBottom,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {'7', new HashSet<Segment> {Segment.Top, Segment.RightTop, Segment.RightBottom}},
                    {
                        '8',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.LeftTop,
                                Segment.RightTop,
                                Segment.Middle,
                                Segment.LeftBottom,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {
                        '9',
                        new HashSet<Segment>
                            {
                                Segment.Top,
                                Segment.LeftTop,
                                Segment.RightTop,
                                Segment.Middle,
                                Segment.RightBottom,
                                Segment.Bottom
                            }
                    },
                    {
                        'L', new HashSet<Segment> {Segment.LeftTop, Segment.LeftBottom, Segment.Bottom}
                    },
                    {
                        'S', new HashSet<Segment> {Segment.Top, Segment.LeftTop, Segment.Middle, Segment.RightBottom, Segment.Bottom}
                    },
                };

        HashSet<Segment> GetSegmentsForCharacter(char character)
        {
            HashSet<Segment> litSegments;
            return characterSegments.TryGetValue(character, out litSegments) ? litSegments : noSegments;
        }

        /// <summary>
        /// Every segment is written, not just the lit ones, so the previous character is fully
        /// replaced. Example: '7' with showDecimalPoint true turns on Top, RightTop, RightBottom
        /// and DecimalPoint and turns the other four off.
        /// </summary>
        internal void DisplayCharacter(char character, bool showDecimalPoint)
        {
            HashSet<Segment> litSegments = GetSegmentsForCharacter(character);

            foreach (var v in this.segments)
            {
                var segment = v.Value;
                if ((v.Key == Segment.DecimalPoint && showDecimalPoint)
                    || litSegments.Contains(v.Key))
                {
                    segment.LedStatus = LedStatus.On;
                }
                else
                {
                    segment.LedStatus = LedStatus.Off;
                }
            }
        }

        /// <summary>
        /// Lights segments by position in the dictionary's enumeration order. For a Dictionary
        /// built only by additions, as here, that order follows insertion: Top, RightTop,
        /// RightBottom, Bottom, LeftBottom, LeftTop, Middle, DecimalPoint. For a count of 3 the
        /// first three are on and the rest off; zero or a negative count turns all off, and 8 or
        /// more turns all on.
        /// </summary>
        internal void DisplaySegmentCount(int count)
        {
            for (int i = 0; i < this.segments.Count; i++)
            {
                this.segments.ElementAt(i).Value.LedStatus = i < count ? LedStatus.On : LedStatus.Off;
            }
        }

        /// <summary>
        /// Also clears the decimal point, whereas DisplayCharacter with an unknown character leaves
        /// the point lit when showDecimalPoint is true.
        /// </summary>
        internal void TurnOff()
        {
            foreach (var segment in this.segments.Values)
            {
                segment.LedStatus = LedStatus.Off;
            }
        }
    }
}
