using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.DisplayUtils
{
    public class MonitorFormatComponentXyzTo2DPosConverter
    {
        #region Private constants

        private const double xLower = -1.0;
        private const double xHigher = 1.0;
        private const double xScale = xHigher - xLower;

        private const double yLower = 0.0;
        private const double yHigher = 1.0;
        private const double yScale = yHigher - yLower;

        private const double normalisedLower = 0.0;
        private const double normalisedHigher = 1.0;

        private const double filteredLower = 0.0;

        #endregion

        #region Private fields

        private readonly double collapseXFactor;  private readonly double collapseYOffset;  private readonly double collapseYFactor;
        private readonly double collapseXOffset;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="zCollapseXFactor"> X factor for the Z->2D collapse effect. </param>
        /// <param name="zCollapseYFactor"> Y factor for the Z->2D collapse effect. </param>
        /// <param name="zCollapseXOffset"> X offset for the Z->2D collapse effect. [optional] </param>
        /// <param name="zCollapseYOffset"> Y offset for the Z->2D collapse effect. [optional] </param>
        public MonitorFormatComponentXyzTo2DPosConverter(
            double zCollapseXFactor,
            double zCollapseYFactor,
            double? zCollapseXOffset = null,
            double? zCollapseYOffset = null)
        {
            collapseXFactor = zCollapseXFactor;
            collapseYFactor = zCollapseYFactor;

            // When no offset is given, the collapsed area is centred: for example factor 0.6 gives
            // offset 0.2, so 0..1 maps to 0.2..0.8.
            collapseXOffset = zCollapseXOffset ?? (1.0 - zCollapseXFactor) * 0.5;
            collapseYOffset = zCollapseYOffset ?? (1.0 - zCollapseYFactor) * 0.5;
        }

        #endregion

        /// <summary>
        /// X is the normalised centre, 0.5, and Y is 0.5.
        /// </summary>
        public static readonly double[] Default2DPosition = new double[]
            {
                (0.0 - xLower) / xScale,
                0.5,
            };
        public double[] Get2DPosition(double x, double y, double z)
        {
            var normalisedX = (x - xLower) / xScale; // Normalised X is between 0.0 and 1.0
            var normalisedY = (y - yLower) / yScale; // Normalised Y is between 0.0 and 1.0
            // Dividing by normalisedHigher, which is 1.0, leaves z unchanged apart from
            // subtracting 0.
            var normalisedZ = (z - normalisedLower) / normalisedHigher; // Normalised Z is between 0.0 and 1.0

            // Only an exact zero skips the collapse; the test uses exact equality, so even a tiny
            // non-zero z takes the scaled path.
            if (normalisedZ.Equals(filteredLower))
                return new[] { normalisedX, normalisedY };

            // Factor and offset are both interpolated by z, so at z 1 the point is fully collapsed and
            // smaller z moves it toward its uncollapsed position. Example: x 1, y 1, z 1, factor 0.6 and default
            // offset 0.2 give (0.8, 0.8).
            var zCollapseXFactor = 1.0 + normalisedZ * (collapseXFactor - 1.0);
            var zCollapseXOffset = normalisedZ * collapseXOffset;
            var zCollapseYFactor = 1.0 + normalisedZ * (collapseYFactor - 1.0);
            var zCollapseYOffset = normalisedZ * collapseYOffset;

            return new double[]
            {
                zCollapseXOffset + normalisedX * zCollapseXFactor,
                zCollapseYOffset + normalisedY * zCollapseYFactor,
            };
        }
    }
}
