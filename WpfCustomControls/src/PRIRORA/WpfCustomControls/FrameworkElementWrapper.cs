using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.GUIUtils.DispatcherUtils;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// An element that shows a visual which a derived class builds (CreateVisual) and which lives on
    /// the program's alternative UI dispatcher, shown here through a HostVisual; the visual is kept
    /// at the wrapper's size. Work on the visual goes through LocalDispatcher.
    /// </summary>
    public abstract class FrameworkElementWrapper : VisualWrapper
    {
        private readonly HostedVisualCreator hostedVisualCreator;
        private Visual hostedVisual;

        protected FrameworkElementWrapper()
        {
            hostedVisualCreator = new HostedVisualCreator(LocalDispatchers.Instance.AlternativeDispatcher);
            // Built at once, so work queued on LocalDispatcher before the wrapper is laid out finds it.
            hostedVisualCreator.CreateVisualTargetHostedFrameworkElement(() => hostedVisual = CreateVisual(), this);
            SizeChanged += OnSizeChanged;
        }

        public Dispatcher LocalDispatcher => hostedVisualCreator.LocalDispatcher;

        /// <summary>Builds the hosted visual; called on LocalDispatcher.</summary>
        protected abstract Visual CreateVisual();

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;
            LocalDispatcher.BeginInvoke(new Action(() =>
            {
                if (hostedVisual is FrameworkElement element)
                {
                    element.Width = size.Width;
                    element.Height = size.Height;
                    element.Measure(size);
                    element.Arrange(new Rect(size));
                }
            }));
        }
    }
}
