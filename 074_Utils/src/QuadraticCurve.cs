/*
 * Maps a value through the identity line plus a quadratic term whose size is set by scale and
 * whose position and spread are set by offset and width.
 */
namespace PRIRORA.UtilsLib {

    using System;

    public class QuadraticCurve {

        #region Fields

        private readonly double scale;

        private readonly double offset;

        private readonly double width;

        #endregion

        #region Constructors

        public QuadraticCurve(double scale, double offset, double width) {
            this.scale = scale;
            this.offset = offset;
            this.width = width;
        }

        #endregion

        #region Methods

        public double Evaluate(double value) {
            // Example: scale 3, offset 0, width 2 and value 1 give 1 + 2·(1 + 1)² / 4 = 3. With
            // scale 1 the result is the value itself. A width of 0 divides by zero in double
            // arithmetic and gives an infinity or NaN instead of throwing.
            var product = value + (this.scale - 1) * (Math.Pow((value - this.offset) + (this.width / 2), 2)) / (2 * this.width);
            return product;
        }

        #endregion
    }

}
