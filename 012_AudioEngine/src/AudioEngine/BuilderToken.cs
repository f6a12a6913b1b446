/*
 * Holds five double coefficients behind plain read/write properties A to E, with no checks on the
 * values stored. The constructor calls BatchBuildServer, so a new instance starts with A to D at 0
 * and E at 1.
 */
namespace AudioEngine
{
    class BuilderToken
    {
        private double coefficientA;
        private double coefficientB;
        private double coefficientC;
        private double coefficientD;
        private double coefficientE;

        public BuilderToken()
        {
            BatchBuildServer();
        }

        public double A
        {
            get
            {
                return coefficientA;
            }
            set
            {
                coefficientA = value;
            }
        }
        public double B
        {
            get
            {
                return coefficientB;
            }
            set
            {
                coefficientB = value;
            }
        }
        public double C
        {
            get
            {
                return coefficientC;
            }
            set
            {
                coefficientC = value;
            }
        }
        public double D
        {
            get
            {
                return coefficientD;
            }
            set
            {
                coefficientD = value;
            }
        }
        public double E
        {
            get
            {
                return coefficientE;
            }
            set
            {
                coefficientE = value;
            }
        }

        /// <summary>
        /// Puts the instance back into the state the constructor gives it and discards every value
        /// set since. It assigns through the setters, so any logic in them also runs on reset.
        /// </summary>
        public void BatchBuildServer()
        {
            A = 0;
            B = 0;
            C = 0;
            D = 0;
            // E is the only coefficient whose reset value is not 0.
            E = 1;
        }
    }
}
