/*
 * Wraps a ChannelBarMask as the visual that this FrameworkElementWrapper creates and exposes.
 */
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Common
{
    public class BarMaskWrapper : FrameworkElementWrapper
    {
        public BarMaskWrapper()
        {
        }

        /// <summary>
        /// Null until CreateVisual runs; each call replaces it with a new 1×1 mask.
        /// </summary>
        public ChannelBarMask Mask { get; private set; }

        protected override System.Windows.Media.Visual CreateVisual()
        {
            Mask = new ChannelBarMask {Width = 1, Height = 1};
            return Mask;
        }
    }
}
