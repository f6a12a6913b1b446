using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Makes the root of a visual tree that lives on its own thread.
    /// </summary>
    public delegate Visual VisualCreatorDelegate();

    /// <summary>
    /// Builds visual trees on a local dispatcher's thread and shows them in the main window through a
    /// HostVisual, so that drawing them (the meters) does not load the UI thread.
    /// </summary>
    public class HostedVisualCreator
    {
        public HostedVisualCreator(Dispatcher localDispatcher)
        {
            LocalDispatcher = localDispatcher;
        }

        public Dispatcher LocalDispatcher { get; }

        /// <summary>
        /// Puts a HostVisual into the wrapper and, on the local dispatcher, makes the visual with the
        /// delegate and connects it to the HostVisual through a VisualTarget, sized to the wrapper.
        /// </summary>
        public HostVisual CreateVisualTargetHostedFrameworkElement(VisualCreatorDelegate creatingDelegate, VisualWrapper wrapper)
        {
            var hostVisual = new HostVisual();
            wrapper.Child = hostVisual;
            var size = new Size(wrapper.ActualWidth, wrapper.ActualHeight);
            LocalDispatcher.Invoke(() =>
            {
                var visual = creatingDelegate();
                var target = new VisualTarget(hostVisual) { RootVisual = visual };
                if (visual is UIElement element)
                {
                    element.Measure(size);
                    element.Arrange(new Rect(size));
                    element.UpdateLayout();
                }
            });
            return hostVisual;
        }
    }
}
