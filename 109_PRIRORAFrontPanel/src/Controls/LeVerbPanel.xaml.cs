/*
 * Code-behind that only loads the panel's XAML content in its constructor and adds no behaviour of
 * its own.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for LeVerbPanel.xaml
    /// </summary>
    public partial class LeVerbPanel : UserControl
    {
        #region Constructor(s)
        public LeVerbPanel()
        {
            InitializeComponent();
        }
        #endregion

    }
}
