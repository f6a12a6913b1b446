using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exports an ILiveDanteExpansionInitComponent that allows management of the
    /// <see cref="IRequiresMaximumVirtualTieLines.RequiresMaximumVtls"/> functionality.
    /// </summary>
    [Export(typeof (ILiveDanteExpansionInitComponent))]
    internal sealed class LdeVirtualTieLineClampController : ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Not marked Shared, so the container's default creation policy applies. Constructing it
        /// is enough to wire everything up.
        /// </summary>
        [ImportingConstructor]
        private LdeVirtualTieLineClampController(
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> consumers)
        {
            // Note the use of Import(AllowDefault = true), as the usage of this device controller
            // is optional.
            if (clamp == null)
            {
                // Without a clamp the consumers are never stored or subscribed, and both fields
                // stay null.
                return;
            }

            maximumVtlConsumers = consumers.ToArray();

            // No 'maximum' consumers means no need to clamp the VTLs.
            if (maximumVtlConsumers.Length == 0)
            {
                // The clamp field stays null here too. Nothing is subscribed, so UpdateClamp is
                // never reached.
                return;
            }

            virtualTieLineCountClamp = clamp;

            foreach (var requiresMaximumVirtualTieLine in maximumVtlConsumers)
            {
                requiresMaximumVirtualTieLine.RequiresMaximumVtlsChanged += OnRequiresMaximumVtlsChanged;
            }

            // isClampedToMax starts false, so the clamp is only set here if some consumer already
            // requires the maximum.
            UpdateClamp();
        }

        private readonly IClampsLiveDanteExpansionVirtualTieLineCount virtualTieLineCountClamp;
        private readonly IRequiresMaximumVirtualTieLines[] maximumVtlConsumers;

        /// <summary>
        /// Indicates whether the VTL count is clamped to the maximum.
        /// </summary>
        private bool isClampedToMax;

        private void UpdateClamp()
        {
            // The clamp is applied if any single consumer requires the maximum. It is released
            // only when none do.
            var requiresMaximum = maximumVtlConsumers.Any(m => m.RequiresMaximumVtls);

            // SetClampToMax is called only on a transition, never repeated for the same state.
            if (requiresMaximum == isClampedToMax)
            {
                // No change.
                return;
            }

            isClampedToMax = requiresMaximum;
            virtualTieLineCountClamp.SetClampToMax(isClampedToMax);
        }

        private void OnRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateClamp();
        }
    }
}
