using System.Windows.Controls.Primitives;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of a real value as a rotary encoder (a RealAssignerControlViewModel as DataContext):
    /// on load it builds its control in the inherited scope (AssignerControlView); dragging the knob
    /// moves the value's control position.
    /// </summary>
    public partial class RealRotaryEncoderView : AssignerControlView
    {
        /// <summary>
        /// The drag, in device-independent pixels, that turns the knob through its whole range.
        /// </summary>
        private const double PixelsPerRange = 200.0;

        public RealRotaryEncoderView()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
        }

        private RealValueViewModel RealValue
        {
            get { return ViewModel<RealAssignerControlViewModel>()?.Value; }
        }

        /// <summary>
        /// While the knob is held the value takes input and touches the function; the server's
        /// values wait until it is let go.
        /// </summary>
        private void Knob_DragStarted(object sender, DragStartedEventArgs e)
        {
            RealValue?.StartProcessingInput();
        }

        /// <summary>
        /// Dragging up turns the knob up; the value's travel multiplier scales the turn. A value in
        /// delta mode takes the turn itself, others the position it turns to.
        /// </summary>
        private void Knob_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var value = RealValue;
            if (value == null)
                return;

            double turn = -e.VerticalChange * RealValueViewModel.ControlPositionRange / PixelsPerRange
                          * value.TravelMultiplier;
            value.ControlPosition = value.InDeltaMode ? turn : value.ControlPosition + turn;
        }

        private void Knob_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RealValue?.StopProcessingInput();
        }
    }
}
