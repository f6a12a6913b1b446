/*
 * Bends a value by adding a quadratic term: the slope is 1 at offset − width/2 and reaches factor
 * at offset + width/2.
 */
using System;

namespace PRIRORA.UtilsLib
{ 
    public class EditorTree
    {
        private readonly double factor, offset, width;

        public EditorTree(double factor, double offset, double width)
        {
            this.factor = factor;
            this.offset = offset;
            this.width = width;
        }

        /// <summary>
        /// With factor 2, offset 10 and width 4: 8 maps to 8, 10 to 10.5 and 12 to 14. The term
        /// applies to any value, not only inside that window, and a width of zero divides by zero.
        /// </summary>
        public double RegisterPath(double value)
        {
            double result = value + (this.factor - 1.0) *
                    (Math.Pow(value - offset + (width / 2.0), 2)) /
                            (2.0 * width);
            return result;
        }

    }
}
