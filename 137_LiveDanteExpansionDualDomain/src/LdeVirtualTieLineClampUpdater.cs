/*
 * Keeps the virtual tie line clamp at maximum while any imported part requires maximum tie lines.
 * The constructor subscribes to each part's change event and applies the initial state. Each event
 * recomputes whether any part requires the maximum, and SetClampToMax is called only when that
 * result flips. With no clamp or no parts, the object subscribes to nothing and stays inert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    ///<summary>
    /// Automatically updates child devices LiveDanteExpansion requirements for virtual tie lines based on
    /// <see cref="IRequiresMaximumVirtualTieLines" /> parts.
    ///</summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeVirtualTieLineClampUpdater : ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeVirtualTieLineClampUpdater(
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> parts)
        {
            if (clamp == null)
            {
                // Without a clamp, parts stays null and nothing is subscribed, so UpdateClamp
                // never runs.
                return;
            }

            this.parts = parts.ToArray();
            if (this.parts.Length == 0)
            {
                // With no parts nothing can require the maximum, so the clamp is never touched.
                return;
            }

            this.clamp = clamp;

            foreach (IRequiresMaximumVirtualTieLines part in this.parts)
            {
                part.RequiresMaximumVtlsChanged += HandleRequiresMaximumVtlsChanged;
            }

            // clampedToMax starts false, so this first call reaches the clamp only when some part
            // already requires the maximum; otherwise the clamp is left in its own initial state.
            UpdateClamp();
        }

        private void UpdateClamp()
        {
            bool requiresMaximumVtls = parts.Any(part => part.RequiresMaximumVtls);

            // Example: parts report false and true, so Any gives true, which differs from false,
            // and the clamp is set once. Later events that still leave some part true make no
            // further calls.
            if (requiresMaximumVtls == clampedToMax)
            {
                return;
            }

            clampedToMax = requiresMaximumVtls;
            clamp.SetClampToMax(clampedToMax);
        }

        private void HandleRequiresMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateClamp();
        }

        private readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
        private readonly IRequiresMaximumVirtualTieLines[] parts;
        private bool clampedToMax;
    }
}
