/*
 * Turns the virtual tie line clamp-to-max on while any requirer wants the maximum and off when
 * none do. Without a clamp or with no requirers the constructor returns early and leaves the
 * instance inert, with no subscriptions. Otherwise it subscribes to each requirer's change event
 * and applies the initial state. SetClampToMax is called only when the combined answer changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    sealed class LdeVirtualTieLineClampCoordinator : ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        LdeVirtualTieLineClampCoordinator(
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
        {
            // Returning here leaves requirers null, which is harmless because no handler has been
            // subscribed.
            if (clamp == null) return;
            this.requirers = requirers.ToArray();
            if (this.requirers.Length == 0) return;

            this.clamp = clamp;
            foreach (IRequiresMaximumVirtualTieLines requirer in this.requirers)
                requirer.RequiresMaximumVtlsChanged += HandleRequiresMaximumVtlsChanged;

            // clampToMax starts false, so this initial call reaches the clamp only if some
            // requirer already wants the maximum.
            UpdateClamp();
        }

        private void UpdateClamp()
        {
            bool requiresMaximum = requirers.Any(requirer => requirer.RequiresMaximumVtls);

            // For example, if two requirers go from one wanting maximum to both wanting it, the
            // answer stays true and the clamp is not called again.
            if (requiresMaximum == clampToMax) return;
            clampToMax = requiresMaximum;

            clamp.SetClampToMax(clampToMax);
        }

        readonly IRequiresMaximumVirtualTieLines[] requirers;
        readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
        bool clampToMax;

        private void HandleRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateClamp();
        }
    }
}
