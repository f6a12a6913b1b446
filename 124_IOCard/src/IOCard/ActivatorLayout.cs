/*
 * Holds a numeric range as two delegates for the lower and upper limit, so the limits are worked
 * out each time they are asked for rather than stored. ToString calls both delegates at formatting
 * time and so shows their current results. Dispose clears both delegates, after which ToString
 * returns "Detached range".
 */
using System;
using System.Linq.Expressions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.RegistryFactory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using Utils.Mje.Facility;
using Io = PRIRORA.SolraLor.Domains.Io;
using SolraLor = PRIRORA.SolraLor;
using UPF = Utils.Mje.PolyfillAttribute;
using Utils.Mje;

namespace PRIRORA.IOCard
{    
    public class ActivatorLayout : IDisposable
    {
        /// <summary>
        /// Both limits stay null until set, which ToString treats as a detached range.
        /// </summary>
        private Func<double> lowerLimit = null;
        private Func<double> upperLimit = null;

        public ActivatorLayout()
        {

        }
        
        /// <summary>
        /// Gets or sets the lower limit of the getting/setting parameter value.
        /// </summary>
        /// <value>
        /// The lower limit.
        /// </value>
        public Func<double> LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }

        /// <summary>
        /// Gets or sets the upper limit of the getting/setting parameter value.
        /// </summary>
        /// <value>
        /// The upper limit.
        /// </value>
        public Func<double> UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        public override string ToString()
        {
            Func<double> pLower = LowerLimit;
            Func<double> pUpper = UpperLimit;
            // If either limit is missing, the fixed text is returned and neither delegate is
            // called.
            if (pLower == null || pUpper == null)
            {
                return "Detached range";
            }

            // Example: delegates returning 0 and 10 give "0 to 10"; string.Format without a
            // provider formats the doubles with the current culture.
            return string.Format("{0} to {1}", pLower(), pUpper());
        }

        ~ActivatorLayout()
        {
            ReduceSelection(false);
        }
        public void Dispose()
        {
            ReduceSelection(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path clears the delegates; derived classes can override this and
        /// should call the base method.
        /// </summary>
        protected virtual void ReduceSelection(bool disposing)
        {
            if (disposing)
            {
                LowerLimit = null;
                UpperLimit = null;
            }
        }
    }
}
