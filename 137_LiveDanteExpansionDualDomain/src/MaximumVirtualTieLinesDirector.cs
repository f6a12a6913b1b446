using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.Severity;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// <para>Monitors the maximum VTL requirements of anything that states it <see cref="IRequiresMaximumVirtualTieLines.RequiresMaximumVtls">requires maximum Virtual Tie Lines</see>. Should such a component exist, it asks the <see cref="IClampsLiveDanteExpansionVirtualTieLineCount">clamp for max VTLs</see> to clamp and drops all dual-domain routes.</para>
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    sealed class MaximumVirtualTieLinesDirector : ILiveDanteExpansionInitComponent
    {
        readonly DualDomainRoutesDropper routesDropper;
        readonly IClampsLiveDanteExpansionVirtualTieLineCount vtlCountClamp;
        readonly IRequiresMaximumVirtualTieLines[] stipulators;

        bool isClamped = false;

        #region Construction

        [ImportingConstructor]
        MaximumVirtualTieLinesDirector( DualDomainRoutesDropper dropper , [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp , [ImportMany] IEnumerable<IRequiresMaximumVirtualTieLines> components )
        {
            // With no clamp or no stipulators the director stays inert: fields stay null and no
            // handlers are hooked, so Evaluate is never reached with null members.
            if (clamp == null) return;

            this.stipulators = components.ToArray();
            if (this.stipulators.Length == 0) return;

            this.routesDropper = dropper;
            this.vtlCountClamp = clamp;

            // hook before examining current state to be sure we get notified
            foreach (var item in this.stipulators)
                item.RequiresMaximumVtlsChanged += OnRequiresMaximumVtlsChanged;

            // examine components
            Evaluate();
        }
        #endregion

        #region Deployment
        /// <summary>
        /// Acts only on a change of the aggregate requirement; repeated events with the same
        /// outcome do nothing, so routes are dropped once per transition into the clamped state.
        /// </summary>
        void Evaluate()
        {
            // determine if a stipulating component exists...
            var mustClamp = this.stipulators.Any( RequiresMaximumVtls );

            // ... is there any point continuing?
            if ( mustClamp == this.isClamped ) return;

            // yes, so carry on
            this.isClamped = mustClamp;

            // drop all dual-domain routes
            if ( this.isClamped )
            {
                SeverityTraces.SystemEventTrace.TraceEvent( System.Diagnostics.TraceEventType.Information , 0 , "Dropping all dual-domain routes and configuring maximum VTLs on LDE." );
                // Routes are dropped before the clamp is set, so no dual-domain route is left in
                // place while the channel split moves to maximum VTLs.
                this.routesDropper.DropAllDualDomainRoutes( "Forcing maximum Virtual Tie Lines on Dante Expansion" , "Refresh" );
            }

            // (un)clamp VTLs
            this.vtlCountClamp.SetClampToMax( this.isClamped );
        }

        /// <summary>
        /// Any stipulator's change re-evaluates all of them, since one component turning off must
        /// not unclamp while another still requires the maximum.
        /// </summary>
        void OnRequiresMaximumVtlsChanged( object sender , EventArgs e ) { Evaluate(); }

        static bool RequiresMaximumVtls( IRequiresMaximumVirtualTieLines component ) => component.RequiresMaximumVtls;

        #endregion
    }
}
