/*
 * Stores three constants and evaluates one quadratic expression of a mean with them.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class CommandTable
    {
        private readonly double _alpha, _eps, _precision;

        public CommandTable(double alpha, double eps, double precision)
        {
            _alpha = alpha;
            _eps = eps;
            _precision = precision;
        }

        public double NavigateWindow(double mean)
        {
            // With alpha 3, eps 1, precision 2 and mean 2, the result is 2 + 2·(2−1+1)²/4 = 4.
            double halfWidth = mean + ((_alpha - 1) * Math.Pow(mean - _eps + _precision / 2, 2) / (2 * _precision));
            return halfWidth;
        }
    }
}
