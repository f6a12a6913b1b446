/*
 * Computes how many VTLs may still be used: the TDM channels the LDE can reach minus the channels
 * projected in use in the busier Dante direction, floored at zero. It recalculates at construction
 * and whenever either reporter raises its change event. MaximumVtlsChanged is raised only when the
 * result actually differs from the stored value.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Reporting
{
    /// <summary>
    /// Reports the maximum VTLs available for use.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    public sealed class MaximumPermittedVtlsReporter
    {
        readonly MaximumAccessibleTdmChannelCountReporter channelCountReporter;
        readonly AggregatedProjectedResourcesUsageReporter usageReporter;

        #region Construction
        [ImportingConstructor]
        MaximumPermittedVtlsReporter( MaximumAccessibleTdmChannelCountReporter channelCountReporter , AggregatedProjectedResourcesUsageReporter usageReporter )
        {
            this.channelCountReporter = channelCountReporter;
            this.usageReporter = usageReporter;

            this.channelCountReporter.MaximumAccessibleTdmChannelsChanged += OnMaximumAccessibleTdmChannelsChanged;
            this.usageReporter.UsageChanged += OnUsageChanged;

            this.Recalculate();
        }
        #endregion

        #region Report
        /// <summary>
        /// Starts at zero and changes only through the MaximumVtls setter, which raises the change
        /// event.
        /// </summary>
        uint maximumVtls;
        #endregion

        #region Event Handling
        public event EventHandler MaximumVtlsChanged { add { maximumVtlsChanged += value; } remove { maximumVtlsChanged -= value; } }
        EventHandler maximumVtlsChanged;

        void OnMaximumVtlsChanged() { this.maximumVtlsChanged?.Invoke( this , EventArgs.Empty ); }
        #endregion

        public uint MaximumVtls
        {
            get { return this.maximumVtls; }
            private set
            {
                // Equal values return early, so a recalculation with the same result raises no
                // event.
                if (this.maximumVtls == value) return;

                this.maximumVtls = value;
                this.OnMaximumVtlsChanged();
            }
        }

        /// <summary>
        /// Takes the larger direction. For example, 40 channels Dante to TDM and 10 channels TDM to
        /// Dante give 40. LINQ Max throws InvalidOperationException if no directions are reported.
        /// </summary>
        uint TdmChannelsInUse
        {
            get
            {
                // projected usage means bandwidth-in-use projected onto the 64 TDM channels available at the MADI port on the LDE.
                // As such, the higher usage in the Dante->TDM direction will mask usage in the TDM->Dante direction
                var usageByDirection = this.usageReporter.Usage.BandwidthUsageByDanteDirection;

                return usageByDirection.Values.Select(GetChannelsInUse).Max();
            }
        }

        void Recalculate()
        {
            ushort ldeChannelsAvailable = this.channelCountReporter.MaximumAccessibleTdmChannels;
            uint tdmCarrierInUse = this.TdmChannelsInUse;

            // Subtracts only when the result stays positive. For example, 64 available and 40 in
            // use give 24 VTLs. 30 available and 40 in use give 0 rather than a wrapped unsigned
            // value.
            this.MaximumVtls = (uint)(ldeChannelsAvailable > tdmCarrierInUse ? ldeChannelsAvailable - tdmCarrierInUse : 0);
        }

        void OnMaximumAccessibleTdmChannelsChanged( object sender , EventArgs e ) { this.Recalculate(); }

        void OnUsageChanged( object sender , EventArgs e ) { this.Recalculate(); }

        static uint GetChannelsInUse( BandwidthUsage usage ) { return usage.ChannelsInUse; }
    }
}
