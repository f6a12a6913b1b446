/*
 * Draws the view model's assigned items and dry items as a grid of rounded cells, six columns
 * wide, painted directly in OnRender. The view model comes from DataContext, and its two change
 * events go through UpdateLocalList. That method either grows the control's height to fit every
 * row, or keeps the height and redraws the rows starting at ScrollOffset. Size changes recompute
 * the cell dimensions from the actual size and the current row count, and each render publishes
 * StartOfListReached and EndOfListReached for bindings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ChannelView.ViewModels.Live.Common;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for AssignedPathRegularsControl.xaml
    /// </summary>
    public partial class AssignedPathRegularsControl
    {
        /// <summary>
        /// Defaults to true because a fresh control shows the list from row zero.
        /// </summary>
        public static readonly DependencyProperty StartOfListReachedProperty =
            DependencyProperty.Register("StartOfListReached", typeof(bool), typeof(AssignedPathRegularsControl), new PropertyMetadata(true));

        public static readonly DependencyProperty EndOfListReachedProperty =
            DependencyProperty.Register("EndOfListReached", typeof(bool), typeof(AssignedPathRegularsControl), new PropertyMetadata(false));

        /// <summary>
        /// Fixed column count; item index maps to cell as row = index / 6, column = index % 6.
        /// </summary>
        private const int m_Columns = 6;
        private double m_ElementHeight;
        private double m_ElementMinHeight;
        private double m_ElementWidth;
        private double m_ElementMinWidth;
        /// <summary>
        /// Height in device-independent pixels given to each row when the control resizes itself to
        /// the list.
        /// </summary>
        private const double m_DefaultStepY = 16;
        private int m_scrollOffset;
        private AssignedPathRegularsViewModel m_viewModel;
        /// <summary>
        /// Starts at 4 visible rows and is replaced by SetValuesWithResize with the number of rows
        /// the items need.
        /// </summary>
        private int m_Rows = 4;
        private RadialGradientBrush m_Brsh;
        private Pen m_Pen;

        /// <summary>
        /// When true, list changes resize the control to show every row; when false, the height
        /// stays and the list scrolls.
        /// </summary>
        private bool isResizedToList = true;

        public bool IsResizedToList
        {
            get => isResizedToList;
            set => isResizedToList = value;
        }

        public int ScrollOffset
        {
            get => m_scrollOffset;
            set
            {
                // Out-of-range values are silently ignored rather than clamped, and the view is
                // not redrawn.
                if (value < 0 || value > ScrollOffsetMax)
                    return;
                m_scrollOffset = value;
                SetValues();
            }
        }

        /// <summary>
        /// Counts the rows needed for both lists minus the visible rows. For example, 30 items need
        /// ceil(30/6) = 5 rows, and with 4 visible rows the maximum offset is 1. With 14 items,
        /// ceil(14/6) = 3 rows, so the result is max(0, 3 - 4) = 0.
        /// </summary>
        private int ScrollOffsetMax => Math.Max(0, (int) Math.Ceiling((m_viewModel.MappedItems.Count + m_viewModel.MappedDryItems.Count) / (double) m_Columns) - m_Rows);

        public AssignedPathRegularsControl()
        {
            InitializeComponent();
            m_Brsh = (RadialGradientBrush) Application.Current.FindResource("RasterRectangleBrush");
            m_Pen = new Pen(m_Brsh, 2);
            // STD-18526 - Make the Pen frozen
            if (m_Pen.CanFreeze)
            {
                // A frozen pen is immutable, so WPF can skip change tracking for it on every
                // render.
                m_Pen.Freeze();
            }

            // DataContextProperty isn't set yet in the constructor, thus we need to watch when it's set...
            DataContextChanged += DataContextFirstSet;
        }


        public bool StartOfListReached
        {
            get => (bool) GetValue(StartOfListReachedProperty);
            set => SetValue(StartOfListReachedProperty, value);
        }

        public bool EndOfListReached
        {
            get => (bool) GetValue(EndOfListReachedProperty);
            set => SetValue(EndOfListReachedProperty, value);
        }

        /// <summary>
        /// Runs on every DataContext change; it unhooks the previous view model so it no longer
        /// triggers redraws. m_viewModel keeps its old value if the new DataContext is not this
        /// view model type.
        /// </summary>
        private void DataContextFirstSet(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is AssignedPathRegularsViewModel oldViewModel)
            {
                oldViewModel.MappedItemsChanged -= UpdateLocalList;
                oldViewModel.MappedDryItemsChanged -= UpdateLocalList;
            }
            if (DataContext is AssignedPathRegularsViewModel viewModel)
            {
                m_viewModel = viewModel;
                viewModel.MappedItemsChanged += UpdateLocalList;
                viewModel.MappedDryItemsChanged += UpdateLocalList;
            }
        }

        private void UpdateLocalList(object sender, EventArgs e)
        {
            // Called when the list of assigned sends changes
            if (IsResizedToList)
            {
                SetValuesWithResize();
            }
            else
            {
                //Make sure the ScrollOffset is not overridden if the change came from the ScrollViewer
                if (ScrollOffset > ScrollOffsetMax)
                    ScrollOffset = ScrollOffsetMax;
                else
                    SetValues();
            }
        }

        /// <summary>
        /// Forces a first render once the control is in the visual tree.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }


        /// <summary>
        /// Redraws the control, works from any thread
        /// </summary>
        public void SetValues()
        {
            //Update the GUI
            Dispatcher.Invoke(InvalidateVisual);
        }

        /// <summary>
        /// Rows are the ceiling of items over columns, for example 14 items give 2 + 1 = 3 rows and
        /// a Height of 48. The Height change leads to OnRenderSizeChanged, which recomputes cell
        /// sizes for the new row count. Both steps go through the Dispatcher so the method can be
        /// called off the UI thread.
        /// </summary>
        public void SetValuesWithResize()
        {
            var itemCount = m_viewModel.MappedItems.Count + m_viewModel.MappedDryItems.Count;
            var rows = itemCount / m_Columns + (itemCount % m_Columns > 0 ? 1 : 0);
            m_Rows = rows;
            Dispatcher.Invoke(() => Height = rows * m_DefaultStepY);
            Dispatcher.Invoke(InvalidateVisual);
        }

        /// <summary>
        /// Updates the element sizes
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Each cell's pitch is the actual size divided by rows or columns, and the drawn
            // element is one pixel smaller to leave a gap between cells.
            base.OnRenderSizeChanged(sizeInfo);
            m_ElementMinHeight = ActualHeight / m_Rows;
            m_ElementHeight = m_ElementMinHeight - 1;
            if (m_ElementHeight < 0) m_ElementHeight = 0;
            m_ElementMinWidth = ActualWidth / m_Columns;
            m_ElementWidth = m_ElementMinWidth - 1;
            if (m_ElementWidth < 0) m_ElementWidth = 0;
            InvalidateVisual();
        }


        /// <summary>
        /// Renders the assigned items
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn until a view model is attached and the cells have a non-zero size.
            if (m_viewModel == null
            || (m_viewModel.MappedItems == null && m_viewModel.MappedDryItems == null)
            || Math.Abs(m_ElementWidth) < double.Epsilon
            || Math.Abs(m_ElementHeight) < double.Epsilon)
                return;

            FormattedText txt;
            // Works on a local copy, so an offset left too large after the list shrank draws from
            // the top without changing ScrollOffset itself.
            var scrollOffset = ScrollOffset;

            if (scrollOffset > ScrollOffsetMax)
                scrollOffset = 0; //If bigger than possible, reset to top

            StartOfListReached = scrollOffset == 0;
            EndOfListReached = (m_Rows + scrollOffset) * m_Columns >= m_viewModel.MappedItems.Count + m_viewModel.MappedDryItems.Count;


            // Pixels-per-DIP makes the formatted text render at the monitor's DPI.
            double fontScale = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            /// Draws the sends that are already assigned
            for (var row = 0; row < m_Rows; row++)
            {
                // Items are laid out row by row, regular items first and dry items after them. The
                // break ends only the current row, but every later row has higher indices and
                // draws nothing either. For example, row 1 at offset 1 and column 2 is index 14;
                // with 10 regular items, that cell shows dry item 4.
                for (var column = 0; column < m_Columns; column++)
                {
                    // If there's no more sends, cancel the drawing
                    if ((row + scrollOffset) * m_Columns + column >= m_viewModel.MappedItems.Count + m_viewModel.MappedDryItems.Count)
                        break;

                    // If it's a send that's already been assigned
                    if ((row + scrollOffset) * m_Columns + column < m_viewModel.MappedItems.Count)
                    {
                        // Regular items get a filled rounded rectangle in the raster brush, with
                        // text in the control's Foreground.
                        txt = new FormattedText(m_viewModel.MappedItems[(row + scrollOffset) * m_Columns + column].ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), FontSize, Foreground, fontScale) { TextAlignment = TextAlignment.Center };
                        drawingContext.DrawRoundedRectangle(m_Brsh, null, new Rect(column * m_ElementMinWidth, row * m_ElementMinHeight, m_ElementWidth, m_ElementHeight), 3, 3);
                    }//Draws the drys that are assigned
                    else
                    {
                        // Dry items get only a 2-pixel outline, inset by 1 pixel so the stroke
                        // stays inside the cell, with text in the raster brush.
                        txt = new FormattedText(m_viewModel.MappedDryItems[(row + scrollOffset) * m_Columns + column - m_viewModel.MappedItems.Count].ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), FontSize, m_Brsh, fontScale) { TextAlignment = TextAlignment.Center };
                        drawingContext.DrawRoundedRectangle(null, m_Pen, new Rect(column * m_ElementMinWidth + 1, row * m_ElementMinHeight + 1, Math.Max(m_ElementWidth - 2, 0), Math.Max(m_ElementHeight - 2, 0)), 3, 3);
                    }

                    // Draws the text that identifies each send in the rounded rectangle created in the canvas
                    drawingContext.DrawText(txt, new Point(column * m_ElementMinWidth + m_ElementWidth / 2, row * m_ElementMinHeight + (m_ElementHeight - txt.Height) / 2));
                }
            }
        }
    }
}
