/*
 * Exposes Dante receive and transmit resource figures for the live setup menu. The reporting model
 * owns two identical resource models. When it is loaded, it passes each one to the assigner scope
 * under its own key, "DanteRx." or "DanteTx.". Each resource model then binds its three integer
 * controls by name within the scope it receives.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using System.Collections.Generic;
    using UIFramework.Assigner;
    using UtilsLib;

    public class DualDomainRoutingReportingViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Both children are added here, so they belong to the container before any LoadInScope
        /// call reaches them.
        /// </summary>
        public DualDomainRoutingReportingViewModel()
        {
            AddChildren(
                DanteReceive = new DualDomainRoutingResourcesViewModel(),
                DanteTransmit = new DualDomainRoutingResourcesViewModel());
        }

        public DualDomainRoutingResourcesViewModel DanteReceive { get; private set; }
        public DualDomainRoutingResourcesViewModel DanteTransmit { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.ExtendAndLoad(
                new Dictionary<string, ILoadsInAssignerScope>
                {
                    { "DanteRx.", DanteReceive },
                    { "DanteTx.", DanteTransmit }
                });
        }
    }

    public class DualDomainRoutingResourcesViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DualDomainRoutingResourcesViewModel()
        {
            AddChildren(
                ProjectedUsage = new IntAssignerControlViewModel(0),
                ProjectedHeadroom = new IntAssignerControlViewModel(0),
                AllocatedUsage = new IntAssignerControlViewModel(0));
        }

        public IntAssignerControlViewModel ProjectedUsage { get; private set; }
        public IntAssignerControlViewModel ProjectedHeadroom { get; private set; }
        public IntAssignerControlViewModel AllocatedUsage { get; private set; }

        /// <summary>
        /// Both instances use the same three control names. Only the scope they receive, through
        /// the parent's ExtendAndLoad with a different key, differs.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { ProjectedUsage, "ProjectedUsage" },
                { ProjectedHeadroom, "ProjectedHeadroom" },
                { AllocatedUsage, "AllocatedUsage" }
            });
        }
    }
}
