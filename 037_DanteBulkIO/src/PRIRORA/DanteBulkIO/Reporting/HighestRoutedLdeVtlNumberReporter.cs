/*
 * Tracks the highest IO number among routed local LDE virtual tie lines and raises an event when
 * it changes. It owns its own LdeVtlRoutesReporter. Every routes-changed event from that reporter
 * recomputes the value from the reporter's current addresses. The property setter raises the
 * change event only when the value differs.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteBulkIO.Reporting
{
    public sealed class HighestRoutedLdeVtlNumberReporter
    {
        private ushort? m_numberOfHighestRoutedLdeVtl;

        private readonly LdeVtlRoutesReporter m_ldeVtlRoutesReporter = new LdeVtlRoutesReporter();

        /// <summary>
        /// Subscribing before the first refresh means route changes from that point onward update
        /// the value; the refresh sets the starting value.
        /// </summary>
        public HighestRoutedLdeVtlNumberReporter()
        {
            m_ldeVtlRoutesReporter.LdeVirtualTieLineRoutesChanged += LdeVtlRoutesChangedHandler;
            RefreshNumberOfHighestRoutedLdeVtl();
        }

        public event EventHandler NumberOfHighestRoutedLdeVtlChanged;

        public ushort? NumberOfHighestRoutedLdeVtl
        {
            get => m_numberOfHighestRoutedLdeVtl;
            private set
            {
                // The value is nullable, so null to null and repeated equal numbers raise no
                // event.
                if (m_numberOfHighestRoutedLdeVtl == value)
                {
                    return;
                }

                m_numberOfHighestRoutedLdeVtl = value;
                OnNumberOfHighestRoutedLdeVtlChanged();
            }
        }

        private void RefreshNumberOfHighestRoutedLdeVtl()
        {
            NumberOfHighestRoutedLdeVtl = CalculateNumberOfHighestRoutedLdeVtl();
        }

        private ushort? CalculateNumberOfHighestRoutedLdeVtl()
        {
            // A fresh set is built from the route database on every call.
            var addresses = m_ldeVtlRoutesReporter.AddressesOfRoutedLdeVirtualTieLines;

            // No routed LDE tie lines yields null rather than a number.
            if (addresses.Count == 0)
            {
                return null;
            }

            // Example: routed addresses with IO 3, 7 and 5 give 7.
            return addresses.Select(address => address.IO).Max();
        }

        private void LdeVtlRoutesChangedHandler(object sender, EventArgs eventArgs)
        {
            RefreshNumberOfHighestRoutedLdeVtl();
        }

        private void OnNumberOfHighestRoutedLdeVtlChanged()
        {
            NumberOfHighestRoutedLdeVtlChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
