using System.Windows;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// One colour of a colour picker (written from its callers: ColourPopupButtonView and 211's
    /// ColourPicker): it shows CurrentColour, is lit while highlighted, and on load builds its LED
    /// switch from CtrlName in the inherited scope (AssignerControlView); a click or Press sends
    /// that switch a press.
    /// </summary>
    public partial class ColourPickerButton : HighlightButtonView
    {
        public static readonly DependencyProperty CurrentColourProperty = DependencyProperty.Register(
            "CurrentColour", typeof(LedColourType), typeof(ColourPickerButton),
            new FrameworkPropertyMetadata(LedColourType.NotSet));

        public ColourPickerButton()
        {
            DataContext = new LedSwitchAssignerControlViewModel();
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }

        /// <summary>
        /// The colour this button offers.
        /// </summary>
        public LedColourType CurrentColour
        {
            get { return (LedColourType)GetValue(CurrentColourProperty); }
            set { SetValue(CurrentColourProperty, value); }
        }

        /// <summary>
        /// Sends a press to the button's switch.
        /// </summary>
        public void Press()
        {
            ViewModel<LedSwitchAssignerControlViewModel>()?.SendPress();
        }
    }
}
