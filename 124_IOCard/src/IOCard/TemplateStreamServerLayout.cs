/*
 * Describes a numeric range whose bounds are delegates, so each read of a limit evaluates the
 * owner's current value rather than a stored number.
 */
using System;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    public class TemplateStreamServerLayout : IDisposable
    {
        #region Fields

        private Func<double> lowerLimit;

        private Func<double> upperLimit;

        #endregion

        #region Constructors

        public TemplateStreamServerLayout()
        {
        }

        #endregion

        #region Properties

        public Func<double> LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }

        public Func<double> UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            Func<double> lower = LowerLimit;
            Func<double> upper = UpperLimit;
            // Either bound missing, as after Dispose, reports a detached range instead of calling
            // a null delegate.
            if ((lower == null) || (upper == null)) {
                return "Detached range";
            }
            // Formats with the current culture, since string.Format gets no provider.
            return string.Format("{0} to {1}", lower(), upper());
        }

        #endregion

        #region IDisposable Members

        ~TemplateStreamServerLayout() { SearchPartition(false); }

        public void Dispose()
        {
            SearchPartition(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalization passes false and clears nothing; clearing the delegates drops the
        /// references to whatever they target.
        /// </summary>
        protected virtual void SearchPartition(bool disposing)
        {
            if (disposing)
            {
                LowerLimit = null;
                UpperLimit = null;
            }
        }

        #endregion
    }
// ReSharper restore InconsistentNaming
}
