/*
 * Models the stem and master panel, with 16 stem and 16 master detail models numbered 1 to 16. It
 * also holds a select switch for each group and one paging control per group, both starting at 0.
 * Load loads the scoped children per console with an empty name prefix. It then binds the two
 * paging controls under the literal names "StemDetails.Paging" and "MasterDetails.Paging". The
 * PageTo methods move a group by requesting a new value on its paging control.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.Channel;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class StemMasterVm : SelectablePanelViewModel
    {
        public StemMasterVm()
        {
            // One dictionary registers both switches, under the keys "StemSelected" and
            // "MasterSelected".
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "StemSelected", PanelStemSelect = new LedSwitchAssignerControlViewModel() }, { "MasterSelected", PanelMasterSelect = new LedSwitchAssignerControlViewModel() } };
            // Enumerable.Range(1, StemCount) yields 1 through 16, so each Number is 1-based.
            // Reading StemCount in the constructor is fine because it is an expression-bodied
            // constant.
            AddChildren( Stems = new ObservableCollection<StemDetailsViewModel>( Enumerable.Range( 1, StemCount ).Select( _ => new StemDetailsViewModel() { Number = _ } ).ToArray() ) );
            AddChildren( Masters = new ObservableCollection<MasterDetailsViewModel>( Enumerable.Range( 1, MasterCount ).Select( _ => new MasterDetailsViewModel() { Number = _ } ).ToArray() ) );
            AddChildren( StemsPaging = new IntAssignerControlViewModel( 0 ) );
            AddChildren( MastersPaging = new IntAssignerControlViewModel( 0 ) );
        }

        #region Public Properties

        public LedSwitchAssignerControlViewModel PanelStemSelect { get; private set; }
        public LedSwitchAssignerControlViewModel PanelMasterSelect { get; private set; }

        public ObservableCollection<StemDetailsViewModel> Stems { get; private set; }
        public int StemCount => 16;
        public ObservableCollection<MasterDetailsViewModel> Masters { get; private set; }
        public int MasterCount => 16;
        public IntAssignerControlViewModel StemsPaging { get; private set; }
        public IntAssignerControlViewModel MastersPaging { get; private set; }

        public LedSwitchAssignerControlViewModel Lock { get; set; }

        #endregion Public Properties

        public override void Load()
        {
            base.Load();
            using ( var _ = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = ""
            } )
            {
                LoadAllScopedChildren( _ );
                // The paging controls are bound only after the scoped children have loaded.
                _.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>() { { StemsPaging, "StemDetails.Paging" }, { MastersPaging, "MasterDetails.Paging" } } );
            }
        }

        public void PageToStemNumber( int stemNumber )
        {
            // The number is passed through unchanged, with no check against StemCount, so a value
            // such as 17 reaches the control as is.
            StemsPaging.RequestSetValue( stemNumber );
        }

        public void PageToMasterNumber( int masterNumber )
        {
            // Like the stem case, this passes masterNumber without a range check against
            // MasterCount.
            MastersPaging.RequestSetValue( masterNumber );
        }
    }
}
