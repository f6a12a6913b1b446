/*
 * Holds three integer assigner controls for projected usage, projected headroom and allocated
 * usage, and binds each one to a fixed name in the assigner scope it is loaded into.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data.IOSetup
{
    public class DualDomainRoutingResourcesViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DualDomainRoutingResourcesViewModel()
        {
            AddChildren(
                ProjectedUsage = new IntAssignerControlViewModel(),
                ProjectedHeadroom = new IntAssignerControlViewModel(),
                AllocatedUsage = new IntAssignerControlViewModel()                
                );
        }

        public IntAssignerControlViewModel ProjectedUsage
        {
            get;
            private set;
        }
    
        public IntAssignerControlViewModel ProjectedHeadroom
        {
            get;
            private set;
        }

        public IntAssignerControlViewModel AllocatedUsage
        {
            get;
            private set;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // These names are unqualified. DualDomainRoutingReportingViewModel passes one copy of
            // this model under a DanteRx. key and another under a DanteTx. key, and those keys are
            // what separate the receive and transmit copies.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    {ProjectedUsage, "ProjectedUsage"},
                    {ProjectedHeadroom,"ProjectedHeadroom"},
                    {AllocatedUsage, "AllocatedUsage"}
                }
                );
        }
    }
}
