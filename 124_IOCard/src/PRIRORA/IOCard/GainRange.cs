/*
 * Holds two delegates that compute the lower and upper gain limits in decibels at the moment they
 * are called, so a range can follow values that change after it is built. Dispose nulls both
 * delegates, after which ToString reports a detached range; the finalizer's Dispose(false) does
 * nothing.
 */
using System;

namespace PRIRORA.IOCard
{
    public class GainRange : IDisposable
    {
        public GainRange()
        {
        }

        private Func<double> lowerLimit;
        private Func<double> upperLimit;

        public Func<double> LowerLimit
        {
            get { return this.lowerLimit; }
            set { this.lowerLimit = value; }
        }

        public Func<double> UpperLimit
        {
            get { return this.upperLimit; }
            set { this.upperLimit = value; }
        }

        public override string ToString()
        {
            var lowerLimit = this.LowerLimit;
            var upperLimit = this.UpperLimit;

            if (lowerLimit == null || upperLimit == null) return "Detached range";

            // For example, delegates returning -10 and 20 give "-10 to 20".
            return String.Format("{0} to {1}", lowerLimit(), upperLimit());
        }

        ~GainRange()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.LowerLimit = null;
                this.UpperLimit = null;
            }
        }
    }
}
