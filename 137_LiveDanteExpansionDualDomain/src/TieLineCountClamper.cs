/*
 * Keeps the LDE virtual tie-line clamp in step with the components that need the maximum number of
 * tie-lines. The constructor gathers every imported requirer, subscribes to each one's change
 * event and sets the initial clamp. Any later change recomputes whether at least one requirer
 * needs the maximum, and only a changed result is sent to the clamper.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles clamping of the number of tie-lines.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class TieLineCountClamper : ILiveDanteExpansionInitComponent
    {
        private readonly IClampsLiveDanteExpansionVirtualTieLineCount clamper;
        private readonly IRequiresMaximumVirtualTieLines[] requirers;
        private bool clampToMax;

        [ImportingConstructor]
        private TieLineCountClamper(
            [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamper,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
        {
            // When no clamper is exported, or when there are no requirers, the constructor returns
            // before subscribing to anything, leaving this object inert.
            if (clamper is null)
            {
                return;
            }

            // Copied into an array so that UpdateClamp checks a fixed set of requirers instead of
            // enumerating the import again.
            this.requirers = [.. requirers];
            if (this.requirers.Length == 0)
            {
                return;
            }

            this.clamper = clamper;

            foreach (IRequiresMaximumVirtualTieLines requirer in this.requirers)
            {
                requirer.RequiresMaximumVtlsChanged += this.OnRequiresMaximumVtlsChanged;
            }

            // clampToMax starts false, so this first update calls the clamper only if some
            // requirer already needs the maximum.
            this.UpdateClamp();
        }

        private void UpdateClamp()
        {
            bool requiresMaximum = this.requirers.Any(static requirer => requirer.RequiresMaximumVtls);
            // The clamper is called only on transitions; for example, a second requirer switching
            // on while one is already on causes no call.
            if (requiresMaximum == this.clampToMax)
            {
                return;
            }

            this.clampToMax = requiresMaximum;
            _ = this.clamper.SetClampToMax(this.clampToMax);
        }

        private void OnRequiresMaximumVtlsChanged(object? sender, EventArgs e) => this.UpdateClamp();
    }
}
