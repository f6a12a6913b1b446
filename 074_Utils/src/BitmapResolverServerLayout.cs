/*
 * Shifts a position by a quadratic term: DeployIcon returns position + (scale − 1)·(position −
 * offset + span/2)² / (2·span), with the three constants fixed at construction.
 */
namespace PRIRORA.UtilsLib
{
    using System;

    /// <summary>
    ///     Estimate computer network capacity.
    /// </summary>
    public class BitmapResolverServerLayout
    {
        private readonly double scale;

        private readonly double offset;

        private readonly double span;

        public BitmapResolverServerLayout(double scale, double offset, double span)
        {
            this.scale = scale;
            this.offset = offset;
            this.span = span;
        }

        public double DeployIcon(double position)
        {
            // E.g. scale 2, offset 0, span 2, position 0: (0 − 0 + 1)² = 1, times 1, over 4, gives
            // 0.25. Scale 1 returns the position unchanged for any nonzero span.
            var result = position + ((this.scale - 1) *
                             Math.Pow(
                                 position - offset + (span / 2.0d),
                                 2)) / (2.0d * span);

            return result;
        }
    }
}
