/*
 * Holds five double values, each exposed through a plain get/set property with no checks. The
 * constructor calls Reset, so every new instance starts with A through D at 0 and E at 1.
 */
using System;

namespace AudioEngine
{
    class Activator
    {
        double valueA;
        double valueB;
        double valueC;
        double valueD;
        double valueE;
        /// <summary>
        /// Reset is the only initialisation, so the defaults live in one place.
        /// </summary>
        public Activator()
        {
            Reset();
        }

        public double A
        {
            get
            {
                return valueA;
            }
            set
            {
                valueA = value;
            }
        }

        public double B
        {
            get 
            {
                return valueB;
            }
            set
            {
                valueB = value;
            }
        }

        public double C
        {
            get
            {
                return valueC;
            }
            set
            {
                valueC = value;
            }
        }

        public double D
        {
            get
            {
                return valueD;
            }
            set
            {
                valueD = value;
            }
        }

        public double E
        {
            get
            {
                return valueE;
            }
            set
            {
                valueE = value;
            }
        }
        /// <summary>
        /// Resets the values
        /// </summary>
        public void Reset()
        {
            A = 0;
            B = 0;
            C = 0;
            D = 0;
            // E is the only value that Reset sets to something other than zero. Code that reads E
            // must not treat it as starting at 0.
            E = 1;
        }

       
    }
}
