using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Tolerance comparer for doubles. The comparison is strict, so a difference equal to epsilon
    /// is unequal, and it is not transitive.
    /// </summary>
    public class DomainTree : IEqualityComparer<double>
    {
        private readonly double _epsilon;

        /// <summary>
        /// Class DomainTree constructor. Set the value of the epsilon to ensure that the comparison of two double precision floating point
        /// number be done in the range of epsilon.
        /// </summary>
        /// <param name="epsilon">epsilon.</param>
        public DomainTree(double epsilon)
        {
            _epsilon = epsilon;
        }

        /// <summary>
        /// Double total number of comparison interface.
        /// </summary>
        /// <param name="x">first double value.</param>
        /// <param name="y">second double value.</param>
        /// <returns>judgement.</returns>
        public bool Equals(double x, double y) =>
          Math.Abs(x - y) < _epsilon;

        /// <summary>
        /// GetHashCode usage report.
        /// </summary>
        /// <param name="obj">double object.</param>
        /// <returns>HashCode.</returns>
        public int GetHashCode(double obj) =>
          0;
    }
}
