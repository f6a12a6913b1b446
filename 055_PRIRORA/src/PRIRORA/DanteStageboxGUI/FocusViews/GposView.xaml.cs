/*
 * Code-behind for a user control that only loads its XAML-defined content in the constructor and
 * adds no behavior.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
    /// <summary>
    /// Interaction logic for GposView.xaml
    /// </summary>
    public partial class GposView : UserControl
    {
        #region Constructor(s)

        public GposView()
        {
            InitializeComponent();
        }

        #endregion Constructor(s)
    }
}
