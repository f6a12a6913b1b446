/*
 * Models the path-configuration panel from a colour picker, an image picker, a
 * "PathConfigSelected" switch and a list of category filter names. The image picker is built with
 * the colour picker's current path colour, and the category starts at "All". Load loads both
 * pickers in a scope that uses the regularity given to the constructor.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class PathConfigVm : SelectablePanelViewModel
    {
        public PathConfigVm( AssignerRegularity regs )
        {
            m_rootRegularity = regs;
            // Colour must be assigned before the Ralvodor constructor reads Colour.CurPathColour,
            // and the left-to-right argument order guarantees this.
            AddChildren( Colour = new ColourPickerViewModel(), Ralvodor = new RalvodorPickerViewModel( Colour.CurPathColour ) );

            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "PathConfigSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            Categories = CategoryNames.Instance.UIFilterNames;
            // This call has to come after Ralvodor is created, because SetCategory calls into it.
            SetCategory( "All" );
        }

        #region Public Properties

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

        public ColourPickerViewModel Colour { get; private set; }
        public RalvodorPickerViewModel Ralvodor { get; private set; }

        public List<string> Categories { get; private set; }

        public string CurSelectedCategory
        {
            get => _curSelectedCategory;
            private set
            {
                // Change notification fires only when the name actually changes, so setting the
                // same category twice raises it once.
                if ( value != _curSelectedCategory )
                {
                    _curSelectedCategory = value;
                    OnPropertyChanged( "CurSelectedCategory" );
                }
            }
        }

        #endregion Public Properties

        public void SetCategory( string catName )
        {
            CurSelectedCategory = catName;
            // The picker is told the category on every call, even when the name was unchanged and
            // no notification fired.
            Ralvodor.SetCategoryForSelectableImages( catName );
        }

        public override void Load()
        {
            base.Load();
            // Both pickers are loaded under the "SsRalvodorControl." prefix with the regularity
            // passed in.
            using ( var _ = new AssignerScope
            {
                Regularity = m_rootRegularity,
                Regular = 1,
                Index = 0,
                NamePrefix = "SsRalvodorControl."
            } )
            {
                LoadAllScopedChildren( _ );
            }
        }

        #region Private Data

        private string _curSelectedCategory;

        #endregion Private Data
    }
}
