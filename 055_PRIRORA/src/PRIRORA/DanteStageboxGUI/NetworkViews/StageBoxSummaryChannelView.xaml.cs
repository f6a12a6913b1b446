/*
 * Code-behind for a channel summary user control, whose constructor only loads the XAML-defined
 * content and adds no behavior.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.NetworkViews
{
    /// <summary>
    /// Interaction logic for StageBoxSummaryChannelView.xaml
    /// </summary>
    public partial class StageBoxSummaryChannelView : UserControl
    {
        #region Constructor(s)

        public StageBoxSummaryChannelView()
        {
            this.InitializeComponent();
        }

        #endregion Constructor(s)
    }
}
