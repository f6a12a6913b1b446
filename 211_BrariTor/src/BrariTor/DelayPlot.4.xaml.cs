using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Draws an open outline along the left, top and right edges of the control.
    /// The outline follows the control's size.
    /// </summary>
    internal partial class BookmarkServiceMemoryResolver : UserControl
    {
        public BookmarkServiceMemoryResolver()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            outline.Points.Clear();
            // Points run bottom-left, top-left, top-right, bottom-right, so the bottom edge stays
            // open; the inset of 1 keeps the left and top strokes inside the control.
            outline.Points.Add(new Point(1, ActualHeight));
            outline.Points.Add(new Point(1, 1));
            outline.Points.Add(new Point(ActualWidth, 1));
            outline.Points.Add(new Point(ActualWidth, ActualHeight));
        }
    }
}
