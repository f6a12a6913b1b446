using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for OwnerNameView.xaml
    /// </summary>
    public partial class OwnerNameView
    {
        /// <summary>
        /// Code-behind only loads the markup; the owner name is bound from the DataContext.
        /// </summary>
        public OwnerNameView()
        {
            InitializeComponent();
        }
    }
}
