using System.Windows;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// An element that shows one visual as its only child, such as the HostVisual of a visual tree
    /// that is drawn on another dispatcher thread (see HostedVisualCreator).
    /// </summary>
    public class VisualWrapper : FrameworkElement
    {
        private Visual child;

        public Visual Child
        {
            get { return child; }
            set
            {
                if (child != null)
                {
                    RemoveVisualChild(child);
                }
                child = value;
                if (child != null)
                {
                    AddVisualChild(child);
                }
            }
        }

        protected override int VisualChildrenCount => child != null ? 1 : 0;

        protected override Visual GetVisualChild(int index)
        {
            if (child == null || index != 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }
            return child;
        }
    }
}
