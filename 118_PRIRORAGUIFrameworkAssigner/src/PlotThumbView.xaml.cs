using System.Windows.Controls.Primitives;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of a real value as a thumb on a plot's horizontal axis (a
    /// RealAssignerControlViewModel as DataContext): on load it builds its control in the inherited
    /// scope (AssignerControlView); the thumb follows and sets the value's control position.
    /// </summary>
    public partial class PlotThumbView : AssignerControlView
    {
        public PlotThumbView()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }

        /// <summary>
        /// While the thumb is held the value takes input and touches the function; the server's
        /// values wait until it is let go.
        /// </summary>
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ViewModel<RealAssignerControlViewModel>()?.Value.StartProcessingInput();
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ViewModel<RealAssignerControlViewModel>()?.Value.StopProcessingInput();
        }
    }
}
