/*
 * Holds pole and zero angles for BiquadCoeffCalculator.GetCoeffsFromPoleZero. The constructor
 * calls SetFlat, so a new instance gives a pass-through section.
 */
namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public class BiquadPoleZero
    {
        public BiquadPoleZero()
        {
            SetFlat();
        }
        private double poleOmega;
        private double poleTheta;
        private double zeroOmega;
        private double zeroTheta;
        private int numPoleZeroPairs;

        /// <summary>
        /// The angles go through Math.Tan, Math.Cos and Math.Sin, so they are in radians.
        /// </summary>
        public double PoleOmega
        {
            get { return poleOmega; }
            set { poleOmega = value; }
        }

        public double PoleTheta
        {
            get { return poleTheta; }
            set { poleTheta = value; }
        }

        public double ZeroOmega
        {
            get { return zeroOmega; }
            set { zeroOmega = value; }
        }

        public double ZeroTheta
        {
            get { return zeroTheta; }
            set { zeroTheta = value; }
        }

        public int NumPoleZeroPairs
        {
            get { return numPoleZeroPairs; }
            set { numPoleZeroPairs = value; }
        }

        /// <summary>
        /// Sets only the pole angles; NumPoleZeroPairs must also be 1 or 2 for the angles to have
        /// any effect.
        /// </summary>
        public void SetPole(double omega, double theta)
        {
            poleOmega = omega;
            poleTheta = theta;
        }

        public void SetZero(double omega, double theta)
        {
            zeroOmega = omega;
            zeroTheta = theta;
        }

        public void SetFlat()
        {
            poleOmega = 0;
            poleTheta = 0;
            zeroOmega = 0;
            zeroTheta = 0;
            numPoleZeroPairs = 0;
        }
    }
}
