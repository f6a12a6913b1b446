/*
 * Shows a movable help window for automation filters, tinted by the filter type it is given.
 * Setting FilterType runs OnFilterTypeChanged, which picks ActiveBrush: blue for Fader, purple for
 * any other value. The close button hides the window instead of closing it. The mouse drags the
 * window through DragMove, while touch drags it by hand: BeginDrag, DoDrag and EndDrag track one
 * touch ID and shift Left and Top.
 */
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for AutomationFilterHelpWindow.xaml
    /// </summary>
    public partial class AutomationFilterHelpWindow : AppMenuWindow
    {
        public AutomationFilterHelpWindow()
        {
            InitializeComponent();
            // The change callback does not run for the default value, so without this call
            // ActiveBrush would stay null until FilterType first changes.
            OnFilterTypeChanged();
        }

        public static readonly DependencyProperty FilterTypeProperty = DependencyProperty.Register(nameof(FilterType), typeof(AutomationStoreRecallFilterViewModelBase.FilterType), typeof(AutomationFilterHelpWindow), new PropertyMetadata(AutomationStoreRecallFilterViewModelBase.FilterType.Fader, (o, a) => ((AutomationFilterHelpWindow)o).OnFilterTypeChanged()));
        public static readonly DependencyProperty ActiveBrushProperty = DependencyProperty.Register(nameof(ActiveBrush), typeof(Brush), typeof(AutomationFilterHelpWindow), new PropertyMetadata(null));

        private void OnFilterTypeChanged()
        {
            // For example, the default Fader gives Blue, and any other filter type gives Purple.
            ActiveBrush = FilterType == AutomationStoreRecallFilterViewModelBase.FilterType.Fader ? Brushes.Blue : Brushes.Purple;
        }
        public AutomationStoreRecallFilterViewModelBase.FilterType FilterType { get => (AutomationStoreRecallFilterViewModelBase.FilterType)GetValue(FilterTypeProperty); set => SetValue(FilterTypeProperty, value); }
        public Brush ActiveBrush { get => (Brush)GetValue(ActiveBrushProperty); private set => SetValue(ActiveBrushProperty, value); }

        private void m_closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the instance so it can be shown again, which a closed WPF window
            // cannot.
            Hide();
        }

        private void m_closeButton_TouchUp(object sender, TouchEventArgs e)
        {
            Hide();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        private void BeginDrag(Point pos)
        {
            m_drag = true;
            m_lastDragPos = pos;
        }

        private void DoDrag(Point pos)
        {
            if (m_drag)
            {
                // Positions are in screen coordinates, so they stay stable while the window moves.
                // A touch moving from (100,50) to (110,45) shifts the window by 10 right and 5 up.
                Vector shift = pos - m_lastDragPos;
                Left += shift.X;
                Top += shift.Y;
                m_lastDragPos = pos;
            }
        }

        private void EndDrag()
        {
            m_drag = false;
        }


        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            BeginDrag(PointToScreen(e.GetTouchPoint(this).Position));
            m_touchId = e.TouchDevice.Id;
            // Capture keeps TouchMove and TouchUp arriving after the finger leaves the grid.
            e.TouchDevice.Capture((UIElement)sender);
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            // Only the touch that started the drag can end it.
            if (m_touchId == e.TouchDevice.Id)
            {
                EndDrag();
                m_touchId = -1;
                e.TouchDevice.Capture(null);
            }
        }

        private void Grid_TouchMove(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Id == m_touchId)
            {
                DoDrag(PointToScreen(e.GetTouchPoint(this).Position));
            }
        }

        private bool m_drag;
        private Point m_lastDragPos;
        /// <summary>
        /// A value of -1 means no touch is dragging.
        /// </summary>
        private int m_touchId = -1;
    }
}
