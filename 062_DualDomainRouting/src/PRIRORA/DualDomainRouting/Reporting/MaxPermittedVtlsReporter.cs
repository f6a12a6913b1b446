/*
 * Serves as an abstract base for a maximum permitted count. A derived class works the count out in
 * RefreshMaximumVtls and assigns it through the protected setter, which raises MaximumVtlsChanged
 * only when the value changes.
 */
using System;

namespace PRIRORA.DualDomainRouting.Reporting
{
    public abstract class MaxPermittedVtlsReporter
    {
        #region Properties
        protected abstract uint HighestDdrCount { get; }
        #endregion
        
        #region Instance Members
        /// <summary>
        /// The value starts at 0, so a first assignment of 0 raises no event.
        /// </summary>
        private uint _maximumVtls;
        #endregion

        protected MaxPermittedVtlsReporter()
        {
        }

        #region MaximumVtls Members

        public uint MaximumVtls
        {
            get { return _maximumVtls; }
            protected set
            {
                if (_maximumVtls == value) return;
                _maximumVtls = value;
                RaiseMaximumVtlsChanged();
            }
        }

        public event EventHandler MaximumVtlsChanged;

        protected abstract void RefreshMaximumVtls();

        private void RaiseMaximumVtlsChanged()
        {
            EventHandler handler = MaximumVtlsChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
