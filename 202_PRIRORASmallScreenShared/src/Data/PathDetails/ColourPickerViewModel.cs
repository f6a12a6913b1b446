using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    /// <summary>
    /// The path configuration panel's colour picker: the selected path's colour, bound to the
    /// console's "PathColour" control in the panel's scope. Written from its caller (PathConfigVm,
    /// which hands the current colour to the icon picker).
    /// </summary>
    public class ColourPickerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ColourPickerViewModel()
        {
            AddChildren( CurPathColour = new LedAssignerControlViewModel() );
        }

        public LedAssignerControlViewModel CurPathColour { get; private set; }

        /// <summary>
        /// Asks the picker's view for its plain form (no category heading or outline).
        /// </summary>
        public bool UseSimpleDisplay
        {
            get => _useSimpleDisplay;
            set
            {
                _useSimpleDisplay = value;
                OnPropertyChanged( "UseSimpleDisplay" );
            }
        }

        private bool _useSimpleDisplay;

        public void LoadInScope( AssignerScope assignerScope )
        {
            assignerScope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>() { { CurPathColour, "PathColour" } } );
        }
    }
}
