/*
 * Builds the layer bank color bar view with a new GenericEnumValueNameAssignerControlViewModel as
 * data context, set before the XAML loads.
 */
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for LayerBankColorBar.xaml
    /// </summary>
    public partial class LayerBankColorBar : AssignerControlView
    {
        public LayerBankColorBar()
        {
            DataContext = new GenericEnumValueNameAssignerControlViewModel();
            InitializeComponent();
        }
    }
}
