/*
 * Keeps a virtual tie line clamp set to maximum while at least one imported requirer reports
 * needing it. The constructor subscribes to each requirer's change event and sets the first state,
 * and each event then rechecks every requirer.
 */
namespace LiveDanteExpansion.DualDomain
{
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

/// <summary>
///     Clamps the virtual tie line count to its maximum while any component requires maximum virtual tie lines.
/// </summary>
[Export(typeof(ILiveDanteExpansionInitComponent))]
sealed class MaximumVirtualTieLineClamp : ILiveDanteExpansionInitComponent
{
    readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
    readonly IRequiresMaximumVirtualTieLines[] requirers;

    /// <summary>
    /// Last value sent to the clamp; it starts false, so if no requirer needs the maximum at
    /// construction, nothing is sent.
    /// </summary>
    bool clampToMax;

    [ImportingConstructor]
    MaximumVirtualTieLineClamp([Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp, [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
    {
        // Without a clamp, or with no requirers, the component stays inert and subscribes to
        // nothing.
        if (clamp == null)
        {
            return;
        }

        this.requirers = requirers.ToArray();
        if (this.requirers.Length == 0)
        {
            return;
        }

        this.clamp = clamp;
        foreach (var item in this.requirers)
        {
            item.RequiresMaximumVtlsChanged += this.OnRequiresMaximumVtlsChanged;
        }

        this.UpdateClamp();
    }

    void UpdateClamp()
    {
        var requiresMax = this.requirers.Any(requirer => requirer.RequiresMaximumVtls);
        // Skipping unchanged results means SetClampToMax is called only on real transitions.
        if (requiresMax == this.clampToMax)
        {
            return;
        }

        this.clampToMax = requiresMax;
        this.clamp.SetClampToMax(this.clampToMax);
    }

    void OnRequiresMaximumVtlsChanged(object sender, System.EventArgs e) => this.UpdateClamp();
}
}
