/*
 * Keeps a clock-selection parameter and a rate parameter in step with a boolean sample parameter,
 * all taken from the configuration block passed to the constructor. When the sample value becomes
 * false, the handler saves the current clock selection and rate, forces both to the internal
 * values and disables them. When it becomes true, it re-enables both and requests the saved values
 * back. Dispose unsubscribes the handler and clears both parameter references, so any later event
 * returns at the null check without touching either parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;


namespace PRIRORA.IOCard
{
    [SuppressMessage("Microsoft.Maintainability", "CA1500:MemberNamesShouldNotMatchContainingTypeName", Justification = "Naming matches protocol.")]
    internal class AddinHelperRegistryTree : IDisposable
    {
        /// <summary>
        /// A clock selection value for internal use when synchronizing with a digital audio reference signal.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection InternalClockSelection = RensaviaOutputPairSettings.ClockSelection.Internal;

        /// <summary>
        /// A sample-rate value for internal use when synchronizing with a digital audio reference signal.
        /// </summary>
        public const RensaviaOutputPairSettings.Rate InternalRate = RensaviaOutputPairSettings.Rate.Unknown;

        /// <summary>
        /// Snapshot taken on the last disable and restored on the next enable; if an enable arrives
        /// before any disable, these still hold their field defaults rather than a saved value.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection initialClockSelection;
        private RensaviaOutputPairSettings.Rate initialRate;

        /// <summary>
        /// The clock selection is held as a bool parameter, so
        /// StoreStreamRegistryTree.ConnectWindow converts its value to the enum when saving and
        /// TestStream converts the enum back when requesting a set.
        /// </summary>
        private DomainDesignerRegistryTree<bool> clockSelectionParameter;
        private DomainDesignerRegistryTree<RensaviaOutputPairSettings.Rate> rateParameter;

        /// <summary>
        /// The closure captures the local sample parameter, because no field keeps it and the same
        /// instance is needed to remove the handler.
        /// </summary>
        private Action detachSampleHandler;

        /// <summary>
        /// Initializes a new instance of the AddinHelperRegistryTree class.
        /// </summary>
        /// <param name="config">The configuration and control block through which access to the parameters is provided.</param>
        public AddinHelperRegistryTree(StreamStackRegistryTree config)
        {
            var sampleParameter = config.CopyCommandAndTestStream;

            this.ClockSelectionParameter = config.AttachReferenceAndTestStream;
            this.RateParameter = config.DisposeDiskAndTestStream;

            // Subscribing last means the handler cannot run before both parameter references are
            // assigned.
            sampleParameter.ValueUpdated += SampleParameter_ValueUpdated;
            this.detachSampleHandler = () => sampleParameter.ValueUpdated -= SampleParameter_ValueUpdated;
        }

        private DomainDesignerRegistryTree<bool> ClockSelectionParameter
        {
            get { return this.clockSelectionParameter; }
            set { this.clockSelectionParameter = value; }
        }

        private DomainDesignerRegistryTree<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return this.rateParameter; }
            set { this.rateParameter = value; }
        }

        private void SampleParameter_ValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.SampleValueUpdated(e.Value);
        }

        private void SampleValueUpdated(bool enabled)
        {
            DomainDesignerRegistryTree<bool> clockSelection = this.ClockSelectionParameter;
            DomainDesignerRegistryTree<RensaviaOutputPairSettings.Rate> rate = this.RateParameter;

            // Both references are null after Dispose, so a late event has no effect.
            if (clockSelection == null || rate == null)
            {
                return;
            }

            if (enabled)
            {
                // On enable, each parameter is re-enabled before its saved value is requested.
                clockSelection.IsEnabled = true;
                clockSelection.RequestSet(StoreStreamRegistryTree.TestStream(this.initialClockSelection));

                rate.IsEnabled = true;
                rate.RequestSet(this.initialRate);
            }
            else
            {
                // On disable, the current values are captured before they are overwritten; each
                // parameter is disabled only after the internal value has been requested.
                this.initialClockSelection = StoreStreamRegistryTree.ConnectWindow(clockSelection.FormattedValue);
                clockSelection.RequestSet(StoreStreamRegistryTree.TestStream(InternalClockSelection));
                clockSelection.IsEnabled = false;

                this.initialRate = rate.FormattedValue;
                rate.RequestSet(InternalRate);
                rate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disposes resources.
        /// </summary>
        ~AddinHelperRegistryTree()
        {
            // With disposing false nothing is released; the handler stays attached.
            this.TermHandlers(false);
        }

        /// <summary>
        /// Disposes parameters.
        /// </summary>
        public void Dispose()
        {
            this.TermHandlers(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes parameters.
        /// </summary>
        /// <param name="disposing">Flag specifying whether or not to dispose of managed resources.</param>
        private void TermHandlers(bool disposing)
        {
            if (disposing)
            {
                if (this.detachSampleHandler != null)
                {
                    // The delegate is set to null after running, so repeated Dispose calls detach
                    // the handler only once.
                    this.detachSampleHandler();
                    this.detachSampleHandler = null;
                }

                this.ClockSelectionParameter = null;
                this.RateParameter = null;
            }
        }
    }
}
