/*
 * Tells an optional tie line count clamp whether to pin the count to its maximum. The flag is true
 * while any imported requirer reports needing maximum virtual tie lines, and it is recomputed
 * whenever one of them signals a change. With no clamp or no requirers, the constructor returns
 * early and the part does nothing.
 */
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    sealed class VectorTokenMethodTree : ILiveDanteExpansionInitComponent
    {
        readonly IClampsLiveDanteExpansionVirtualTieLineCount tieLineCountClamp;
        readonly IRequiresMaximumVirtualTieLines[] requirers;

        /// <summary>
        /// Starts false, so the first UpdateClamp calls SetClampToMax only if some requirer already
        /// needs the maximum.
        /// </summary>
        bool clampToMax;

        [ImportingConstructor]
        VectorTokenMethodTree(
            [Import( AllowDefault = true )] IClampsLiveDanteExpansionVirtualTieLineCount clamp,
            [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> maximumRequirers)
        {
            // Returning before any subscription means UpdateClamp never runs while the fields are
            // unset.
            if( clamp == null )
            {
                return;
            }

            requirers = maximumRequirers.ToArray();

            if( requirers.Length == 0 )
            {
                return;
            }

            tieLineCountClamp = clamp;

            foreach (IRequiresMaximumVirtualTieLines requirer in requirers)
            {
                requirer.RequiresMaximumVtlsChanged += HandleRequiresMaximumVtlsChanged;
            }

            UpdateClamp();
        }

        void UpdateClamp()
        {
            bool tempClamp = requirers.Any(requirer => requirer.RequiresMaximumVtls);

            // The clamp is called only when the flag actually flips, not on every requirer event.
            if( tempClamp == clampToMax )
            {
                return;
            }

            clampToMax = tempClamp;
            tieLineCountClamp.SetClampToMax( clampToMax );
        }

        void HandleRequiresMaximumVtlsChanged(object sender, System.EventArgs e)
        {
            UpdateClamp();
        }

    }
}
