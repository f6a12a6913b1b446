/*
 * Pages a 36-VCA view between two banks that start at regulars 1 and 37, alongside the mute
 * groups, and loads both into one per-console scope under the instance prefix plus SsVcaMg.
 * TogglePage sends the other bank's start regular through VcaPaging. The paging output change then
 * updates m_curVcaRegular and IsOnPage2, so the page state follows the paging output rather than
 * the toggle call. PageButtonVisible turns true once VcaMaxPaths reaches 37.
 */
using System.ComponentModel;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletVcaMgVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        #region Properties
        private readonly string          m_instancePrefix;
        public PagedVcasViewModel        VcasVm { get; private set; }
        public MuteGroupsViewModel       MuteGroupVm { get; private set; }
        
        private bool m_isOnPage2;
        public bool IsOnPage2 
        {
            get { return m_isOnPage2;  }
            set
            {
                if (m_isOnPage2 == value)
                {
                    return;
                }
                m_isOnPage2 = value;
                OnPropertyChanged("IsOnPage2");
            }
        }

        private bool m_pageButtonVisible;
        public bool PageButtonVisible
        {
            get { return m_pageButtonVisible; }
            set
            {
                if (m_pageButtonVisible == value)
                {
                    return;
                }
                m_pageButtonVisible = value;
                OnPropertyChanged("PageButtonVisible");
            }
        }

        private const int FirstVcaPageStartRegular  = 1;
        /// <summary>
        /// With 36 VCAs per page, matching the PagedVcasViewModel size, the second page starts at 1
        /// + 36 = 37.
        /// </summary>
        private const int SecondVcaPageStartRegular = FirstVcaPageStartRegular + 36;
        private int m_curVcaRegular;
        #endregion

        #region Public and Internal Methods
        public TabletVcaMgVm(string instancePrefix)
        {
            // The first page is assumed until the paging output reports otherwise.
            m_curVcaRegular = FirstVcaPageStartRegular;

            m_instancePrefix = instancePrefix;

            AddChildren
            (
                VcasVm = new PagedVcasViewModel(36),
                MuteGroupVm = new MuteGroupsViewModel()
            );
           // PropertyChanged fires for any property of VcaPaging, and the handler ignores which
           // one changed and rereads OutputValue.
           VcasVm.VcaPaging.PropertyChanged += PagingOutputValueChanged;
           VcasVm.VcaMaxPaths.IntValueChanged += VcaMaxPathsOnIntValueChanged;
        }

        private void VcaMaxPathsOnIntValueChanged(object sender, System.EventArgs eventArgs)
        {
            // For example, 36 paths give false and 37 or more give true, since a second page needs
            // regular 37 to exist.
            PageButtonVisible = VcasVm.VcaMaxPaths.IntValue >= SecondVcaPageStartRegular;
        }

        public override void Load()
        {
            // The VCAs and mute groups share one scope at regular 1 and index 0.
            var assignerScope = new AssignerScope
            {
                Regularity  = Regularity,
                Regular     = FirstVcaPageStartRegular,
                Index       = 0,
                NamePrefix  = m_instancePrefix+"SsVcaMg."
            };
            VcasVm.LoadInScope(assignerScope);
            MuteGroupVm.LoadInScope(assignerScope);
        }

        public void TogglePage()
        {
            // Moves from 1 to 37 and from any other value back to 1; m_curVcaRegular changes only
            // when the paging output comes back.
            int nextVcaRegular = m_curVcaRegular == FirstVcaPageStartRegular ? SecondVcaPageStartRegular : FirstVcaPageStartRegular;
            VcasVm.VcaPaging.Send(nextVcaRegular);
        }

        private void PagingOutputValueChanged(object sender, PropertyChangedEventArgs e)
        {
            var currentPage = VcasVm.VcaPaging.OutputValue;
            // A null output leaves the current page and IsOnPage2 as they were.
            if (currentPage != null)
            {
                m_curVcaRegular = (int)currentPage;
                // Any regular other than 37 counts as the first page.
                IsOnPage2 = m_curVcaRegular == SecondVcaPageStartRegular;
            }
        }

        #endregion

    }
}
