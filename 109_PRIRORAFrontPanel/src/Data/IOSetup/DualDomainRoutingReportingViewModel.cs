/*
 * Groups two routing-resource view models, one for Dante receive and one for transmit, and loads
 * them into an assigner scope under separate prefixes.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data.IOSetup
{
    public class DualDomainRoutingReportingViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DualDomainRoutingReportingViewModel()
        {
            AddChildren(
                DanteReceive = new DualDomainRoutingResourcesViewModel(),
                DanteTransmit = new DualDomainRoutingResourcesViewModel()
                );
        }

        public DualDomainRoutingResourcesViewModel DanteReceive 
        {
            get; private set;
        }

        public DualDomainRoutingResourcesViewModel DanteTransmit
        {
            get; private set;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Both children are the same type, so the "DanteRx." and "DanteTx." keys are what keep
            // their assigner names apart.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"DanteRx.", DanteReceive},
                    {"DanteTx.", DanteTransmit}
                }
            );
        }
    }
}
