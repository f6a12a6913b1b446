/*
 * Forces the LDE virtual tie-line count to its maximum while any imported requirer asks for
 * maximum VTLs. It re-evaluates on each requirer's change event. When the clamp turns on, every
 * dual-domain route is dropped first and then the clamp is set; when it turns off, only the clamp
 * is released. Without a clamp service or without any requirer, the component subscribes to
 * nothing and does nothing.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.Severity;

    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class StreamDictionaryActivityService : ILiveDanteExpansionInitComponent
    {

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.AutoAdjustment.MaximumVirtualTieLinesEnforcer",
                SourceLevels.Information);

        private readonly DualDomainRoutesDropper routesDropper;

        private readonly IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClamp;

        private readonly IRequiresMaximumVirtualTieLines[] requirers;

        /// <summary>
        /// Starts false, matching an unclamped count.
        /// </summary>
        private bool isClampedToMax;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamDictionaryActivityService"/> class.
        /// </summary>
        [ImportingConstructor]
        private StreamDictionaryActivityService(
            DualDomainRoutesDropper routesDropper,
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
        {
            // The clamp import allows a default, so it can be missing; then the constructor stops
            // before storing or subscribing anything.
            if (virtualTieLineCountClamp == null)
            {
                return;
            }

            this.requirers = requirers.ToArray();
            // With no requirers, the requirer array is kept but nothing is subscribed and
            // UpdateClamp never runs.
            if (this.requirers.Length == 0)
            {
                return;
            }

            this.routesDropper = routesDropper;
            this.virtualTieLineCountClamp = virtualTieLineCountClamp;

            foreach (IRequiresMaximumVirtualTieLines requirer in this.requirers)
            {
                requirer.RequiresMaximumVtlsChanged += this.OnRequiresMaximumVtlsChanged;
            }

            // An initial check covers requirers that already need the maximum before any change
            // event.
            this.UpdateClamp();
        }

        private void UpdateClamp()
        {
            // One requirer asking is enough to clamp.
            bool requiresMaximum = this.requirers.Any(c => c.RequiresMaximumVtls);
            // An unchanged answer calls nothing; so at construction, if no requirer needs the
            // maximum, SetClampToMax is not called at all.
            if (requiresMaximum == this.isClampedToMax)
            {
                return;
            }

            this.isClampedToMax = requiresMaximum;

            // Routes are dropped only when the clamp turns on, and before the count is raised.
            if (this.isClampedToMax)
            {
                Logger.TraceEvent(TraceEventType.Information, 0, "Dropping all dual-domain routes and configuring maximum VTLs on LDE.");
                this.routesDropper.DropAllDualDomainRoutes("Forcing maximum Virtual Tie Lines on Dante Expansion", "Refresh");
            }

            // Reached on every change of state, in both directions.
            this.virtualTieLineCountClamp.SetClampToMax(this.isClampedToMax);
        }

        private void OnRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            this.UpdateClamp();
        }
    }
}
