/*
 * Tablet view model that pairs an aux view model with a bus navigation view model and offers fixed
 * shortcuts for choosing bus pages. The constructor builds both children and gives the aux child
 * the instance prefix and the lock switch. Load must run first: it loads the base container, then
 * loads the navigation model in a per-console scope keyed by the prefix, and then loads the aux
 * child. Each shortcut runs the select command of one fixed page entry, or the next-page command.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletAuxVm : ContainerViewModel
    {
        /// <summary>
        /// Public const, so its value is copied into callers at compile time; Load uses it as the
        /// scope regularity.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        private string m_instancePrefix;

        public AuxVm AuxViewModel { get; private set; }
        public BusNavigationViewModel AuxNavigation { get; private set; }

        private LedSwitchAssignerControlViewModel SurfaceLock { get; set; }

        public TabletAuxVm(string instancePrefix, LedSwitchAssignerControlViewModel Lock)
        {
            m_instancePrefix = instancePrefix;
            SurfaceLock = Lock;
            // The aux child gets the same lock instance this object holds, so both refer to one
            // switch.
            AuxViewModel = new AuxVm { OptionalInstancePrefix = instancePrefix, Lock = SurfaceLock};
            AuxNavigation = new BusNavigationViewModel(new[]
                                                   {
                                                       new BusPageSetViewModel(12, 6, false),
                                                       new BusPageSetViewModel(12, 2, true)
                                                   }, 10000);
        }

        public override void Load()
        {
            base.Load();

            new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1
            }.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                { m_instancePrefix + "AuxNavigation.", AuxNavigation }
            });

            AuxViewModel.Load();
        }

        public void SelectAuxOption1()
        {
            // Indexes 0 to 5 of FullBusPageData must exist when these shortcuts run; each Execute
            // gets null as its parameter.
            AuxNavigation.FullBusPageData[0].SelectCommand.Execute(null);
        }

        public void SelectAuxOption2()
        {
            AuxNavigation.FullBusPageData[1].SelectCommand.Execute(null);
        }

        public void SelectAuxOption3()
        {
            AuxNavigation.FullBusPageData[2].SelectCommand.Execute(null);
        }

        public void SelectAuxOption4()
        {
            AuxNavigation.FullBusPageData[3].SelectCommand.Execute(null);
        }

        public void SelectAuxOption5()
        {
            AuxNavigation.FullBusPageData[4].SelectCommand.Execute(null);
        }

        public void SelectAuxOption6()
        {
            AuxNavigation.FullBusPageData[5].SelectCommand.Execute(null);
        }

        public void SelectDryAuxOption1()
        {
            // The dry shortcuts index DryBusPageData, a separate list, at 0 and 1.
            AuxNavigation.DryBusPageData[0].SelectCommand.Execute(null);
        }

        public void SelectDryAuxOption2()
        {
            AuxNavigation.DryBusPageData[1].SelectCommand.Execute(null);
        }

        public void GoToNextPage()
        {
            AuxNavigation.SelectNextNavigationPageCmd.Execute(null);
        }
    }
}
