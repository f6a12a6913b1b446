/*
 * Holds one section's five coefficients as mutable doubles, which a calculator either passes to
 * the constructor or fills through the setters.
 */
namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class BiquadCoeffs
    {
        public BiquadCoeffs()
        {
        }

        public BiquadCoeffs(double coeffA, double coeffB, double coeffC, double coeffD, double coeffE)
        {
            this.coeffA = coeffA;
            this.coeffB = coeffB;
            this.coeffC = coeffC;
            this.coeffD = coeffD;
            this.coeffE = coeffE;
        }

        private double coeffA;
        private double coeffB;
        private double coeffC;
        private double coeffD;
        /// <summary>
        /// With E defaulting to 1 and A to D at zero, a parameterless instance is a pass-through.
        /// Unsupported modes and unmatched pole-zero counts return this value.
        /// </summary>
        private double coeffE = 1;

        public double CoeffA
        {
            get { return coeffA; }
            set { coeffA = value; }
        }

        public double CoeffB
        {
            get { return coeffB; }
            set { coeffB = value; }
        }

        public double CoeffC
        {
            get { return coeffC; }
            set { coeffC = value; }
        }

        public double CoeffD
        {
            get { return coeffD; }
            set { coeffD = value; }
        }

        public double CoeffE
        {
            get { return coeffE; }
            set { coeffE = value; }
        }
    }
}
