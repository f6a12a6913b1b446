using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>Equality comparer for double</summary>
    public class QueueTree : IEqualityComparer<double>
    {
        private readonly double tolerace;

        public QueueTree(double tolerace)
        {
            this.tolerace = tolerace;
        }

        public bool Equals(double x, double y)
        {
            // Strictly less than the tolerance, so a tolerance of 0 makes every pair unequal. With
            // 0.01, 1.0 and 1.005 are equal.
            return Math.Abs(x-y) < tolerace;
        }

        public int GetHashCode(double obj)
        {
            // Tolerance-based equality cannot be bucketed consistently, so all values share one hash.
            return 0;
        }
    }
}
