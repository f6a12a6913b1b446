/*
 * Keeps the virtual tie line count clamp set to maximum while any imported requirer reports that
 * it needs the maximum. If no clamp is exported or there are no requirers, the constructor returns
 * early and the controller does nothing afterwards. Otherwise it subscribes to every requirer's
 * change event and recomputes the any-of result. It calls SetClampToMax only when that result
 * differs from the last value it sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LiveDanteExpansionVirtualTieLineClampController :
        ILiveDanteExpansionInitComponent
    {
        private readonly IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClamp;

        private readonly IRequiresMaximumVirtualTieLines[] maximumVirtualTieLinesRequirers;

        /// <summary>
        /// Starts false, so at start-up the clamp is told only if some requirer already needs the
        /// maximum.
        /// </summary>
        private bool clampToMax;

        [ImportingConstructor]
        private LiveDanteExpansionVirtualTieLineClampController(DualDomainRoutesDropper routesDropper,
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount
                virtualTieLineCountClamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
        {
            if (virtualTieLineCountClamp == null)
                return;
            maximumVirtualTieLinesRequirers = requirers.ToArray();
            if (maximumVirtualTieLinesRequirers.Length == 0)
                return;
            this.virtualTieLineCountClamp = virtualTieLineCountClamp;
            foreach (IRequiresMaximumVirtualTieLines requirer in maximumVirtualTieLinesRequirers)
            {
                requirer.RequiresMaximumVtlsChanged += HandleRequiresMaximumVtlsChanged;
            }

            UpdateClamp();
        }

        private void UpdateClamp()
        {
            // Recomputed across all requirers on each event, not just the sender.
            bool requiresMaximum = maximumVirtualTieLinesRequirers.Any(requirer => requirer.RequiresMaximumVtls);
            if (requiresMaximum == clampToMax)
                return;
            clampToMax = requiresMaximum;
            virtualTieLineCountClamp.SetClampToMax(clampToMax);
        }

        private void HandleRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateClamp();
        }
    }
}
