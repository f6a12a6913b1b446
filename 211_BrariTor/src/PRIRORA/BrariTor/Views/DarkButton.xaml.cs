/*
 * Button wrapper whose template holds an inner PriroraButton named PART_InternalPriroraButton.
 * ForcedColour is copied onto that inner button's MainColour when the template is applied and each
 * time the property changes, so the colour reaches the button whichever of the two happens first.
 * Press runs the press command of a LedSwitchAssignerControlViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for DarkButton.xaml
    /// </summary>
    public partial class DarkButton
    {
        /// <summary>
        /// Stays null until OnApplyTemplate finds the part, or if the template has no such part or
        /// it is not a PriroraButton.
        /// </summary>
        private PriroraButton _priroraButton;

        public DarkButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// NotSet, the default, means no forcing: the inner button keeps its own colour.
        /// </summary>
        public static readonly DependencyProperty ForcedColourProperty =
            DependencyProperty.Register("ForcedColour", typeof(LedColourType), typeof(DarkButton),
                new UIPropertyMetadata(default(LedColourType), OnForcedColourPropertyChanged));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var template = Template;
            if (template == null)
                return;

            // Looked up by name in the template instead of through a XAML field, because the part
            // exists only once the template has been applied.
            _priroraButton = template.FindName("PART_InternalPriroraButton", this) as PriroraButton;
            CopyCondition(this);
        }

        /// <summary>
        /// Runs only when the value actually changes, so on its own it cannot push a colour set
        /// before the template was applied; OnApplyTemplate covers that case.
        /// </summary>
        private static void OnForcedColourPropertyChanged(object source, DependencyPropertyChangedEventArgs e)
        {
            CopyCondition((DarkButton) source);
        }

        public LedColourType ForcedColour
        {
            get { return (LedColourType) GetValue(ForcedColourProperty); }
            set { SetValue(ForcedColourProperty, value); }
        }

        /// <summary>
        /// Does nothing until the template part is found. Setting NotSet afterwards leaves the last
        /// forced colour on the button.
        /// </summary>
        private static void CopyCondition(DarkButton darkButton)
        {
            PriroraButton button = darkButton._priroraButton;
            LedColourType forcedColour = darkButton.ForcedColour;
            if (button != null && forcedColour != LedColourType.NotSet)
                button.MainColour = forcedColour;
        }

        /// <summary>
        /// Does nothing when the data context is any other type; the command is executed with a
        /// null parameter and CanExecute is not checked.
        /// </summary>
        public void Press()
        {
            if (DataContext is LedSwitchAssignerControlViewModel dataContext)
            {
                dataContext.ActualPressCommand.Execute(null);
            }
        }
    }
}
