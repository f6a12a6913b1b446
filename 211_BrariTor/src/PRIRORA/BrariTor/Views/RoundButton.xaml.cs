/*
 * Button that starts with its own LedSwitchAssignerControlViewModel and sets ViewModelInjected
 * once that DataContext is replaced.
 */
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public partial class RoundButton : ButtonView
    {
        public RoundButton()
        {
            this.DataContext = new LedSwitchAssignerControlViewModel();
            InitializeComponent();
            // Subscribing after the first assignment keeps that assignment from counting as an
            // injection.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ViewModelInjected = true;
        }
    }
}
