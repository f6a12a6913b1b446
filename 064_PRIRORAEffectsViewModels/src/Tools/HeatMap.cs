/*
 * Maps a number to a colour by blending between colour stops spaced evenly from the minimum to the
 * maximum value. Values at or beyond either end take the first or last stop. Otherwise the value's
 * fraction of the range picks two neighbouring stops and blends their red, green and blue
 * channels, giving an opaque result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PRIRORA.Effects.ViewModels.Tools
{
    public class HeatMap
    {
        private readonly double _minValue, _maxValue;
        private readonly List<Color> _colours;

        public HeatMap(double minValue, double maxValue, params Color[] colours)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _colours = colours.ToList();
        }

        public double MinValue
        {
            get { return _minValue; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
        }

        public IEnumerable<Color> Colours
        {
            // Hands out a copy, so callers cannot change the stops.
            get { return new List<Color>(_colours); }
        }

        public Color GetColour(double value)
        {
            var count = _colours.Count;

            var x = (value - MinValue) / (MaxValue - MinValue);
            if (x <= 0)
                return _colours[0];
            if (x >= 1)
                return _colours[count - 1];

            // With three stops and x = 0.75, v = 1.5, so i = 1 and dv = 0.5, halfway between stops
            // 1 and 2.
            var v = x * (count - 1);
            var i = (int)v;
            var i1 = i + 1;
            var dv = v - i;
            var dr = _colours[i1].R - _colours[i].R;
            var dg = _colours[i1].G - _colours[i].G;
            var db = _colours[i1].B - _colours[i].B;
            return Color.FromRgb((byte)(_colours[i].R + dv * dr), (byte)(_colours[i].G + dv * dg), (byte)(_colours[i].B + dv * db));
        }

        public Color GetAverageColour()
        {
            return GetColour(0.5 * (MinValue + MaxValue));
        }
    }
}
