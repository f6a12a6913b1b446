using System.Windows.Controls.Primitives;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of a real value as a fader (a RealAssignerControlViewModel as DataContext): on load
    /// it builds its control in the inherited scope (AssignerControlView); the fader follows and
    /// sets the value's control position.
    /// </summary>
    public partial class RealValueFaderView : AssignerControlView
    {
        public RealValueFaderView()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }

        /// <summary>
        /// While the thumb is held the value takes input and touches the function; the server's
        /// values wait until it is let go.
        /// </summary>
        private void Fader_DragStarted(object sender, DragStartedEventArgs e)
        {
            ViewModel<RealAssignerControlViewModel>()?.Value.StartProcessingInput();
        }

        private void Fader_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ViewModel<RealAssignerControlViewModel>()?.Value.StopProcessingInput();
        }
    }
}
