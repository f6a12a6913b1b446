using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' list box. Its views scroll it by its scroll viewer (the one of its template).
    /// </summary>
    public class PriroraListBox : ListBox
    {
        /// <summary>
        /// The scroll viewer of the list's template; null before the template is applied.
        /// </summary>
        public ScrollViewer GetScrollViewer()
        {
            return FindScrollViewer(this);
        }

        private static ScrollViewer FindScrollViewer(Visual visual)
        {
            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual;
                if (child == null)
                    continue;

                var scrollViewer = child as ScrollViewer ?? FindScrollViewer(child);
                if (scrollViewer != null)
                    return scrollViewer;
            }
            return null;
        }
    }
}
