/*
 * Keeps a virtual tie line clamp at maximum while at least one imported component reports that it
 * requires the maximum number of virtual tie lines, and releases it when none does. The
 * constructor subscribes to each component's change event and evaluates once. Each event
 * re-evaluates the whole set, and the clamp is called only when the combined answer changes.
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
    internal sealed class
        VirtualTieLineClampController :
            ILiveDanteExpansionInitComponent
    {
        private readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
        private readonly IRequiresMaximumVirtualTieLines[]
            components;

        private bool clampedToMax;

        [ImportingConstructor]
        private VirtualTieLineClampController(
            [Import(AllowDefault = true)]
            IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineClamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requiringComponents)
        {
            // If no clamp is exported, or no component requires the maximum, the constructor
            // returns before subscribing and the controller never calls a clamp.
            if (virtualTieLineClamp == null)
                return;

            components = requiringComponents.ToArray();
            if (components.Length == 0)
                return;

            clamp = virtualTieLineClamp;
            foreach (IRequiresMaximumVirtualTieLines dualDomainComponent in components)
            {
                dualDomainComponent.RequiresMaximumVtlsChanged += ComponentRequiresMaximumVtlsChanged;
            }

            UpdateClamp();
        }

        private void UpdateClamp()
        {
            bool componentRequiresMaximumVtls =
                components.Any(dualDomainComponent => dualDomainComponent.RequiresMaximumVtls);

            // clampedToMax starts false, so the first evaluation calls SetClampToMax only if some
            // component already needs the maximum.
            if (componentRequiresMaximumVtls == clampedToMax)
                return;

            clampedToMax = componentRequiresMaximumVtls;
            clamp.SetClampToMax(clampedToMax);
        }

        private void ComponentRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateClamp();
        }
    }
}
