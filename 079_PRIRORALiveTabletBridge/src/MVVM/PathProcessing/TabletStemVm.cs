/*
 * Wraps a StemVm that shares the instance prefix and the surface lock, together with a stem
 * navigation model built from two page sets. Load binds the navigation under the instance prefix
 * plus StemNavigation. in a per-console scope at regular 1, then loads StemVm. The select methods
 * run the select command of a fixed page entry, and GoToNextPage runs the navigation's next-page
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Stem;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletStemVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private string m_instancePrefix;

        #region Properties

        public StemVm StemViewModel { get; private set; }
        public BusNavigationViewModel StemNavigation { get; private set; }
        private LedSwitchAssignerControlViewModel SurfaceLock { get; set; }

        #endregion

        #region Public and Internal Methods
        public TabletStemVm(string instancePrefix, LedSwitchAssignerControlViewModel Lock)
        {
            m_instancePrefix = instancePrefix;
            SurfaceLock = Lock;
            // StemVm receives the same prefix and the surface lock switch, which may be null.
            StemViewModel = new StemVm() { OptionalInstancePrefix = instancePrefix, Lock = SurfaceLock };

            // The select methods below reach FullBusPageData entries 0 to 5 and DryBusPageData
            // entries 0 to 1, so the page data built from these sets must hold at least that many
            // entries.
            StemNavigation = new BusNavigationViewModel(new[]
                {
                    new BusPageSetViewModel(12, 6, false),
                    new BusPageSetViewModel(12, 2, true)
                }, 10000);
        }

        public override void Load()
        {
            base.Load();

            // Only the navigation is loaded into this scope; StemViewModel loads afterwards on its
            // own.
            new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1
            }
            .ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {m_instancePrefix + "StemNavigation.",StemNavigation}
            });

            StemViewModel.Load();
        }

        /// <summary>
        /// Option numbers are one-based and map to zero-based page entries, so option 1 runs the
        /// select command of entry 0 with a null parameter.
        /// </summary>
        public void SelectStemOption1()
        {
            StemNavigation.FullBusPageData[0].SelectCommand.Execute(null);
        }

        public void SelectStemOption2()
        {
            StemNavigation.FullBusPageData[1].SelectCommand.Execute(null);
        }

        public void SelectStemOption3()
        {
            StemNavigation.FullBusPageData[2].SelectCommand.Execute(null);
        }

        public void SelectStemOption4()
        {
            StemNavigation.FullBusPageData[3].SelectCommand.Execute(null);
        }

        public void SelectStemOption5()
        {
            StemNavigation.FullBusPageData[4].SelectCommand.Execute(null);
        }

        public void SelectStemOption6()
        {
            StemNavigation.FullBusPageData[5].SelectCommand.Execute(null);
        }

        public void SelectDryStemOption1()
        {
            StemNavigation.DryBusPageData[0].SelectCommand.Execute(null);
        }

        public void SelectDryStemOption2()
        {
            StemNavigation.DryBusPageData[1].SelectCommand.Execute(null);
        }

        /// <summary>
        /// Moves on through the navigation's next-page command; no page index is kept here.
        /// </summary>
        public void GoToNextPage()
        {
            StemNavigation.SelectNextNavigationPageCmd.Execute(null);
        }

        #endregion
    }
}
