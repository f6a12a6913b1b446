/*
 * Keeps one optional clamp in step with every imported component that may require the maximum
 * virtual-tie-line count. When both a clamp and at least one requirer exist, the constructor
 * subscribes to each requirer's change event and applies the current state once. Each update ORs
 * all requirers' flags and calls the clamp only when that result differs from the last value sent.
 */
#region using
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using System.Linq;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
#endregion using

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Bridges a virtual-tie-line provider to any writer that must honor a maximum VTL count.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    sealed class VirtualTieLineClampCoordinator : ILiveDanteExpansionInitComponent
    {
        readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
        readonly IRequiresMaximumVirtualTieLines[]            requirers;
        /// <summary>
        /// Last value sent to the clamp; it starts false, so the first update calls the clamp only
        /// if some requirer already needs the maximum.
        /// </summary>
        bool                                                    clampedToMax;
        #region constructor
        [ImportingConstructor]
        VirtualTieLineClampCoordinator([Import(AllowDefault=true)]IClampsLiveDanteExpansionVirtualTieLineCount clamp,
            [ImportMany]IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
        {
            #region require
            // Without a clamp the coordinator stays inert, with no subscriptions and null fields.
            if(clamp == null)
                return;
            #endregion require
            this.requirers = requirers.ToArray();
            #region require
            if(this.requirers.Length == 0)
                return;
            #endregion require
            this.clamp = clamp;
            foreach(var requirer in this.requirers)
                requirer.RequiresMaximumVtlsChanged += this.OnRequiresMaximumVtlsChanged;
            // Applies the state requirers already hold, since no change event may follow.
            UpdateClamp();
        }
        #endregion constructor

        void UpdateClamp()
        {
            var required = requirers.Any(r => r.RequiresMaximumVtls);
            // Two requirers, one turning false while the other stays true: the result stays true,
            // so the clamp is not called again.
            if(required == clampedToMax)
                return;
            this.clampedToMax = required;
            this.clamp.SetClampToMax(clampedToMax);
        }

        void OnRequiresMaximumVtlsChanged(object sender, EventArgs e) { UpdateClamp(); }
    }
}
