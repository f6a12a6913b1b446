namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Cubic curve between two points, given the values and slopes at both ends.
    /// </summary>
    public class HermiteSegment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xStart">x of the start point</param>
        /// <param name="xEnd">x of the end point</param>
        /// <param name="yStart">value at the start point</param>
        /// <param name="yEnd">value at the end point</param>
        /// <param name="slopeStart">slope at the start point</param>
        /// <param name="slopeEnd">slope at the end point</param>
        public HermiteSegment( double xStart, double xEnd,
															double yStart, double yEnd, double slopeStart,
															double slopeEnd )
        {
            _xStart = xStart;
            _xEnd = xEnd;
            _yStart = yStart;
            _yEnd = yEnd;
            _slopeStart = slopeStart;
            _slopeEnd = slopeEnd;

            // Endpoint slopes are scaled by the segment width because ValueAt works in x
            // normalised to 0..1. Example: points (0,0) and (2,2) with both slopes 1 give _a1 =
            // 1*2 - 2 = 0 and _a2 = -2 + 2 = 0, a straight line.
            _a1 = _slopeStart * ( _xEnd - _xStart ) - ( _yEnd - _yStart );
            _a2 = -_slopeEnd * ( _xEnd - _xStart ) + ( _yEnd - _yStart );
        }


        /// <summary>
        /// Value of the curve at the given x.
        /// </summary>
        public double ValueAt( double xValue )
        {
            // x is 0 at the start and 1 at the end. There the cubic term vanishes and the value is
            // yStart or yEnd. With the example above, ValueAt(1) gives 1.
            double x = ( xValue - _xStart ) / ( _xEnd - _xStart );
            double delta0 = ( 1 - x ) * _yStart + x * _yEnd
                            + x * ( 1 - x ) * ( _a1 * ( 1 - x ) + _a2 * x );

            return delta0;
        }


        /// <summary>
        /// Values of the curve at evenly spaced points from start to end.
        /// </summary>
        /// <param name="pointCount">number of points</param>
        public double[] Sample( int pointCount )
        {
            double[] ary = new double[pointCount];

            // Both ends are included, so 5 points over 0..2 step by 0.5. A pointCount of 0 returns
            // an empty array.
            double delta_x = pointCount > 1 ? ( _xEnd - _xStart ) / ( pointCount - 1 ) : 0 ;
            for ( int i = 0; i < pointCount; i++ )
            {
                double x = _xStart + i * delta_x;
                ary[i] = ValueAt( x );
            }
            return ary;
        }

        readonly double _xStart;
        readonly double _xEnd;
        readonly double _yStart;
        readonly double _yEnd;
        readonly double _slopeStart;
        readonly double _slopeEnd;

        readonly double _a1;
        readonly double _a2;
    }
}
