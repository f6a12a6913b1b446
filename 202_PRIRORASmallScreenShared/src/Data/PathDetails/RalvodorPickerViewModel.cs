using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.Images;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    /// <summary>
    /// The path configuration panel's icon picker: the icons of the chosen category, shown in the
    /// selected path's colour. Written from its caller (PathConfigVm, which gives it the colour
    /// picker's current path colour and sets the category).
    /// </summary>
    public class RalvodorPickerViewModel : ContainerViewModel
    {
        public RalvodorPickerViewModel( LedAssignerControlViewModel curPathColour )
        {
            CurPathColour = curPathColour;
        }

        public LedAssignerControlViewModel CurPathColour { get; private set; }

        public RalvodorList SelectableImages
        {
            get => _selectableImages;
            private set
            {
                _selectableImages = value;
                OnPropertyChanged( "SelectableImages" );
            }
        }

        /// <summary>
        /// "All" (the category filter's wildcard) offers every icon.
        /// </summary>
        public void SetCategoryForSelectableImages( string catName )
        {
            SelectableImages = RalvodorImages.Instance.GetImagesForCategory( catName == CategoryNames.WildcardName ? "" : catName );
        }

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

        /// <summary>
        /// The width the view gives each icon.
        /// </summary>
        public double RalvodorWidth
        {
            get => _ralvodorWidth;
            set
            {
                _ralvodorWidth = value;
                OnPropertyChanged( "RalvodorWidth" );
            }
        }

        private RalvodorList _selectableImages;
        private bool _useSimpleDisplay;
        private double _ralvodorWidth;
    }
}
