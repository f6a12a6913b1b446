/*
 * Computes a value from x and three fixed parameters that the constructor sets and that never
 * change afterwards.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class CurveFunction
    {
        private readonly double alpha;
        private readonly double mu;
        private readonly double     sigma;
        public CurveFunction(double alpha, double mu, double sigma) { this.alpha = alpha; this.mu = mu; this.sigma = sigma; }
        /// <summary>
        /// With alpha of 1 the quadratic term vanishes and x is returned as is; sigma of zero makes
        /// the division give infinity or NaN.
        /// </summary>
        public double Evaluate(double x) { var result = x + (alpha - 1) * Math.Pow((x - mu + sigma / 2.0), 2) / (2.0 * sigma); return result; }
    }
}
