/*
 * Maps LED colours to the resource key strings of gradient fill brushes, and adds two brush
 * extensions: one averages a linear gradient into a single solid colour, the other returns a
 * half-opacity copy of a brush. The colour table is held privately, and the public property hands
 * out a new copy on each read, so callers can change their dictionary without touching the shared
 * table. The table holds only key strings, not brushes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    public static class BroadcastFills
    {
        #region Resource Keys

        public static readonly string BlueKey        = "GradientBrush.Blue";
        public static readonly string CyanKey        = "GradientBrush.Cyan";
        public static readonly string GrassGreenKey  = "GradientBrush.GrassGreen";
        public static readonly string RedKey         = "GradientBrush.Red";
        public static readonly string LightBlueKey   = "GradientBrush.LightBlue";
        public static readonly string LightGreenKey  = "GradientBrush.LightGreen";
        public static readonly string MagentaKey     = "GradientBrush.Magenta";
        public static readonly string OrangeKey      = "GradientBrush.Orange";
        public static readonly string PinkKey        = "GradientBrush.Pink";
        public static readonly string PurpleKey      = "GradientBrush.Purple";
        public static readonly string LightRedKey    = "GradientBrush.LightRed";
        public static readonly string WhiteKey       = "GradientBrush.White";
        public static readonly string YellowKey      = "GradientBrush.Yellow";
        public static readonly string BlackKey       = "GradientBrush.Black";
        public static readonly string TransparentKey = "GradientBrush.Transparent";

        #endregion

        /// <summary>
        /// Returns the related brush resource key to a led colour.
        /// </summary>
        /// <returns>The led colour background brush resource key.</returns>
        public static Dictionary<LedColourType, string> BrushResourceKeyByLedColour {
            // Each get builds a fresh Dictionary from keyByLedColour, so a caller's edits never
            // reach the shared table, at the price of one allocation per access.
            get{ return new Dictionary<LedColourType, string>(keyByLedColour);}}
        /// <summary>
        /// Only the listed colours have a key; LedColourType.NotSet has no entry here, so indexing
        /// the returned dictionary with it throws KeyNotFoundException, while TryGetValue returns
        /// false.
        /// </summary>
        private static readonly Dictionary<LedColourType, string> keyByLedColour = new Dictionary<LedColourType, string>()
            {
                {LedColourType.White, WhiteKey},
                {LedColourType.Red, RedKey},
                {LedColourType.Green, GrassGreenKey},
                {LedColourType.Blue, BlueKey},
                {LedColourType.Cyan, CyanKey},
                {LedColourType.Magenta, MagentaKey},
                {LedColourType.Yellow, YellowKey},
                {LedColourType.Orange, OrangeKey},
                {LedColourType.Purple, PurpleKey},
                {LedColourType.LightGreen, LightGreenKey},
                {LedColourType.Pink, PinkKey},
                {LedColourType.LightBlue, LightBlueKey},
                {LedColourType.Black, BlackKey},
            };

        /// <summary>
        /// Calculates an average colour from a linear brush
        /// </summary>
        /// <param name="lgb">The brush that is fully one colour at start and one colour at end.</param>
        /// <returns>A solid colour averaged from the two colours of the brush.</returns>
        public static SolidColorBrush ToSolidColourBrush(this LinearGradientBrush lgb)
        {
            // A brush with a null or empty stop collection has no colour to average and yields
            // null instead of a brush.
            if (lgb.GradientStops != null && lgb.GradientStops.Count > 0)
            {
                // A single stop already is a solid colour, so it is returned directly without the
                // weighting below.
                if (lgb.GradientStops.Count == 1)
                    return new SolidColorBrush(lgb.GradientStops[0].Color);

                // OrderBy yields a sorted copy, so neighbouring entries form the gradient's
                // segments while the brush's own stop collection keeps its order.
                GradientStop[] gradientStops = lgb.GradientStops.OrderBy(stop => stop.Offset).ToArray();            

                // The span from the first to the last offset is the total by which each segment's
                // width is divided, so the weights add up to one.
                double totalWidth = gradientStops.Last().Offset - gradientStops.First().Offset;
                double a = 0, r = 0, g = 0, b = 0;
                for (int i = 1; i < gradientStops.Count(); i++)
                {
                    // Each segment adds the mean of its two end colours weighted by its share of
                    // the span; with stops at 0 (R 0), 0.5 (R 100) and 1 (R 100), each weight is
                    // 0.25, giving r = 0.25·100 + 0.25·200 = 75.
                    var all = (.5 * (gradientStops[i].Offset - gradientStops[i - 1].Offset)) / totalWidth;
                    a = a + (all * (gradientStops[i].Color.A + gradientStops[i - 1].Color.A));
                    r = r + (all * (gradientStops[i].Color.R + gradientStops[i - 1].Color.R));
                    g = g + (all * (gradientStops[i].Color.G + gradientStops[i - 1].Color.G));
                    b = b + (all * (gradientStops[i].Color.B + gradientStops[i - 1].Color.B));
                }

                // The channels are weighted means of byte values, so they stay within 0 to 255;
                // Convert.ToByte rounds to the nearest whole number, with halves going to the even
                // neighbour.
                return new SolidColorBrush(new Color()
                {
                    A = System.Convert.ToByte(a),
                    R = System.Convert.ToByte(r),
                    G = System.Convert.ToByte(g),
                    B = System.Convert.ToByte(b)
                });
            }
            else
                return null;

        }

        /// <summary>
        /// Reduce a clone of a Brush's Opacity to 50%
        /// </summary>
        /// <param name="brush"></param>
        /// <returns></returns>
        public static Brush ToSemiTransparentBrush(this Brush brush)
        {
            // Working on a clone leaves the source brush unchanged, and a clone of a frozen brush
            // is unfrozen, so its Opacity can be set.
            Brush semiOpaqueBrush = brush.Clone(); 
                       

            // Opacity is set to 0.5 outright rather than halved, so a brush that was already at
            // 0.3 becomes more opaque.
            semiOpaqueBrush.Opacity = 0.5;
            return semiOpaqueBrush;
        }

    }
}
