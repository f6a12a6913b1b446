/*
 * Code-behind for a reverb user control that exposes a visibility property for an ER type selector
 * and updates it whenever the data context changes. When the new context is a ReverbHallViewModel
 * whose EffectType is Reverb_ER the selector is shown; for any other effect type it is collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels.Reverb;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Reverb
{
    /// <summary>
    /// Interaction logic for ReverbHallControl.xaml
    /// </summary>
    public partial class ReverbHallControl : UserControl
    {
        public ReverbHallControl()
        {
            InitializeComponent();
            // Subscribing in the constructor means the visibility is recomputed each time a view
            // model is assigned or inherited.
            DataContextChanged += OnDataContextChanged;
        }
        
        /// <summary>
        /// Defaults to Collapsed, so the selector stays hidden until a Reverb_ER view model
        /// arrives.
        /// </summary>
        public static readonly DependencyProperty ErTypeSelectorVisibilityProperty =
            DependencyProperty.Register("ErTypeSelectorVisibility", typeof(Visibility), typeof(ReverbHallControl), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ErTypeSelectorVisibility
        {
            get => (Visibility)GetValue(ErTypeSelectorVisibilityProperty);
            set => SetValue(ErTypeSelectorVisibilityProperty, value);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // A null or non-ReverbHallViewModel context returns early, leaving the previous
            // visibility value unchanged.
            if (!(DataContext is ReverbHallViewModel vm))
                return;

            if (vm.EffectType == EffectsRackType.Reverb_ER)
            {
                ErTypeSelectorVisibility = Visibility.Visible;
            }
            else
            {
                ErTypeSelectorVisibility = Visibility.Collapsed;
            }
        }
    }
}
