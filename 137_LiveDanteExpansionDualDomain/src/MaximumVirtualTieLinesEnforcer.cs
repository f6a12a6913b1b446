/*
 * Forces the LDE's VTL count to its maximum while any imported component reports
 * RequiresMaximumVtls. It recomputes the combined flag at construction and on each component's
 * change event, and acts only when the flag flips. Turning on first drops all dual-domain routes
 * and then clamps. Turning off only releases the clamp. Without a clamp controller, or with no
 * requiring components, it stays inert and subscribes to nothing.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.Severity;

    /// <summary>
    /// Clamps the LDE virtual tie line count to the maximum while any component requires maximum VTLs.
    /// All dual-domain routes are dropped when the maximum becomes required.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class MaximumVirtualTieLinesEnforcer : ILiveDanteExpansionInitComponent
    {
        #region Static Fields

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.AutoAdjustment.MaximumVirtualTieLinesEnforcer", SourceLevels.Information);

        #endregion

        #region Fields

        /// <summary>
        /// Set only when the enforcer is active.
        /// </summary>
        private readonly DualDomainRoutesDropper dualDomainRoutesDropper;

        /// <summary>
        /// Null, and never used, when no controller was exported.
        /// </summary>
        private readonly IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClampController;

        /// <summary>
        /// Snapshot of the imported components, taken once. Components exported later are not seen.
        /// </summary>
        private readonly IRequiresMaximumVirtualTieLines[] requiresMaximumVirtualTieLinesComponents;

        /// <summary>
        /// Starts false, so the first enforcement acts only if some component already requires the
        /// maximum.
        /// </summary>
        private bool requiresMaximumVtls;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The early returns leave every field except possibly the component array unset and attach
        /// no handlers, so the enforcer never does anything afterwards.
        /// </summary>
        [ImportingConstructor]
        private MaximumVirtualTieLinesEnforcer(
            DualDomainRoutesDropper dualDomainRoutesDropper, 
            [Import(AllowDefault = true)]
            IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClampController, 
            [ImportMany]
            IEnumerable<IRequiresMaximumVirtualTieLines> requiresMaximumVirtualTieLinesComponents)
        {
            if (virtualTieLineCountClampController == null)
            {
                return;
            }

            this.requiresMaximumVirtualTieLinesComponents = requiresMaximumVirtualTieLinesComponents.ToArray();
            if (this.requiresMaximumVirtualTieLinesComponents.Length == 0)
            {
                return;
            }

            this.dualDomainRoutesDropper = dualDomainRoutesDropper;
            this.virtualTieLineCountClampController = virtualTieLineCountClampController;

            // Every component's change event leads back to the same recomputation over all
            // components.
            foreach (IRequiresMaximumVirtualTieLines requiresMaximumVirtualTieLinesComponent in
                this.requiresMaximumVirtualTieLinesComponents)
            {
                requiresMaximumVirtualTieLinesComponent.RequiresMaximumVtlsChanged += this.HandleRequiresMaximumVtlsChanged;
            }

            // The first enforcement applies any requirement that is already present. If none is,
            // nothing is called, not even SetClampToMax(false).
            this.EnforceMaximumVirtualTieLines();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Combines the flags with Any. For example, with flags false, true, false the result is
        /// true, and it stays true until every flag is false.
        /// </summary>
        private void EnforceMaximumVirtualTieLines()
        {
            bool newRequiresMaximumVtls = this.requiresMaximumVirtualTieLinesComponents.Any(x => x.RequiresMaximumVtls);
            if (newRequiresMaximumVtls == this.requiresMaximumVtls)
            {
                return;
            }

            this.requiresMaximumVtls = newRequiresMaximumVtls;
            // Routes are dropped only when the requirement turns on, before the clamp changes the
            // VTL count.
            if (this.requiresMaximumVtls)
            {
                Log.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "Dropping all dual-domain routes and configuring maximum VTLs on LDE.");
                this.dualDomainRoutesDropper.DropAllDualDomainRoutes(
                    "Forcing maximum Virtual Tie Lines on Dante Expansion", 
                    "Refresh");
            }

            // Called on both transitions, so the clamp always follows the combined flag.
            this.virtualTieLineCountClampController.SetClampToMax(this.requiresMaximumVtls);
        }

        #endregion

        #region Event Handling

        private void HandleRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            this.EnforceMaximumVirtualTieLines();
        }

        #endregion
    }
}
