using System.Windows;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A slim button that shows its checked state with its own background brush. A click hands
    /// the press to SendPress, which derived buttons send on (118's slim assigner button); the
    /// checked state follows what they set with SetCheckState, not the click.
    /// </summary>
    public class SlimButton : PriroraButton
    {
        public static readonly DependencyProperty CheckedBackgroundBrushProperty =
            DependencyProperty.Register(nameof(CheckedBackgroundBrush), typeof(Brush), typeof(SlimButton),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The background the button's style shows while it is checked.
        /// </summary>
        public Brush CheckedBackgroundBrush
        {
            get { return (Brush)GetValue(CheckedBackgroundBrushProperty); }
            set { SetValue(CheckedBackgroundBrushProperty, value); }
        }

        public void SetCheckState(bool isChecked)
        {
            Checked = isChecked;
        }

        protected override void OnClick()
        {
            base.OnClick();
            SendPress();
        }

        /// <summary>
        /// Called on each click; the base sends nothing.
        /// </summary>
        protected virtual void SendPress()
        {
        }
    }
}
