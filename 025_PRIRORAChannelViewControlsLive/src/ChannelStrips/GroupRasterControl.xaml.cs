/*
 * Draws the view model's mapped items, then its mapped dry items, as a six-column grid of numbered
 * rounded tiles: filled for mapped items and outlined for dry ones. The view model's change events
 * call UpdateLocalList. It either grows the control's height to fit every row, or keeps the row
 * count and clamps the row scroll offset, and then redraws through the dispatcher.
 * OnRenderSizeChanged splits the actual size into per-tile sizes that OnRender reads. OnRender
 * also updates the StartOfListReached and EndOfListReached flags for the current offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ChannelView.ViewModels.Live.Common;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class GroupRasterControl : UserControl
    {
        #region dependency properties
        /// <summary>
        /// True while the first visible row is row zero; OnRender sets it, not the ScrollOffset
        /// setter.
        /// </summary>
        public static readonly DependencyProperty StartOfListReachedProperty = DependencyProperty.Register(
            "StartOfListReached", typeof (bool), typeof (GroupRasterControl), new PropertyMetadata(true));

        /// <summary>
        /// True when the visible rows reach or pass the last item; OnRender sets it on every draw.
        /// </summary>
        public static readonly DependencyProperty EndOfListReachedProperty = DependencyProperty.Register(
            "EndOfListReached", typeof (bool), typeof (GroupRasterControl), new PropertyMetadata(false));

        #endregion dependency properties

        #region private member

        /// <summary>
        /// OnRenderSizeChanged derives these values. mTileHeight is the row height, and mTileWidth
        /// is the row height less one pixel, used as the tile height. mTileAvailableWidth is the
        /// column width, and mTileAvailableHeight is the column width less one pixel, used as the
        /// tile width. The missing pixel leaves a gap between tiles.
        /// </summary>
        private double mTileWidth = 0;
        private double mTileHeight = 0;
        private double mTileAvailableWidth = 0;
        private double mTileAvailableHeight = 0;
        private const int m_Columns = 6;
        /// <summary>
        /// Number of visible rows; it stays at four unless SetValuesWithResize sets it to the rows
        /// needed for all items.
        /// </summary>
        private int m_Rows = 4;
        /// <summary>
        /// Height in device-independent pixels given to each row when the control resizes itself to
        /// the list.
        /// </summary>
        private const double m_DefaultStepY = 16;
        bool m_ResizeToList = true;
        private GroupRasterControlViewModel m_ViewModel = null;
        private RadialGradientBrush m_RasterBrush;
        private Pen m_BorderPen;
        #endregion private member

        public GroupRasterControl()
        {
            InitializeComponent();
            // FindResource throws when no resource with this key exists, so the application must
            // define it before the control is constructed.
            m_RasterBrush = (RadialGradientBrush) Application.Current.FindResource("RasterRectangleBrush");
            m_BorderPen = new Pen(m_RasterBrush, 2);
            // A frozen pen cannot change, so WPF can reuse it in every render without tracking
            // changes.
            if (m_BorderPen.CanFreeze)
            {
                m_BorderPen.Freeze();
            }
            DataContextChanged += DataContextFirstSet;
        }



        /// <summary>
        /// When true, list changes resize the control to show every row; when false, the row count
        /// stays fixed and ScrollOffset pages through the rows.
        /// </summary>
        public bool IsResizedToList
        {
            get { return m_ResizeToList; }
            set
            {
                m_ResizeToList = value;
            }
        }

        #region property declaration



        private int m_ScrollOffset = 0;
        /// <summary>
        /// Offset in whole rows, not items. Values below zero or above ScrollOffsetMax are ignored,
        /// and an accepted value triggers a redraw.
        /// </summary>
        public int ScrollOffset
        {
            get { return m_ScrollOffset; }
            set
            {
                if (value >= 0 && value <= ScrollOffsetMax)
                {
                    m_ScrollOffset = value;

                    SetValues();
                }
            }
        }

        /// <summary>
        /// Rows needed for all items minus the visible rows, never below zero. For example, 25
        /// items in 4 rows give ceil(25/6) = 5 rows, so the maximum offset is 1.
        /// </summary>
        private int ScrollOffsetMax
        {
            get
            {
                return Math.Max(0,
                    (int) Math.Ceiling((m_ViewModel.MappedItems.Count + m_ViewModel.MappedDryItems.Count) / (double) 6) -
                    m_Rows);
            }
        }

        public bool StartOfListReached
        {
            get { return (bool) GetValue(StartOfListReachedProperty); }
            set { SetValue(StartOfListReachedProperty, value); }
        }

        public bool EndOfListReached
        {
            get { return (bool) GetValue(EndOfListReachedProperty); }
            set { SetValue(EndOfListReachedProperty, value); }
        }

        #endregion property declaration

        #region event handlers

        /// <summary>
        /// Moves the change subscriptions from the old view model to the new one; m_ViewModel only
        /// changes when the new context is a GroupRasterControlViewModel.
        /// </summary>
        private void DataContextFirstSet(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldContext = e.OldValue as GroupRasterControlViewModel;
            if (oldContext != null)
            {
                oldContext.MappedItemsChanged -= UpdateLocalList;
                oldContext.MappedDryItemsChanged -= UpdateLocalList;
            }
            var dataContext = DataContext as GroupRasterControlViewModel;
            if (dataContext != null)
            {
                m_ViewModel = dataContext;
                dataContext.MappedItemsChanged += UpdateLocalList;
                dataContext.MappedDryItemsChanged += UpdateLocalList;
            }
        }


        private void UpdateLocalList(object sender, EventArgs e)
        {
            if (IsResizedToList)
            {
                SetValuesWithResize();
            }
            else
            {
                // In fixed-row mode a shrinking list can leave the offset past its new maximum.
                // Assigning the clamped value through the setter already redraws, so SetValues is
                // only needed in the other branch.
                if (ScrollOffset > ScrollOffsetMax)
                {
                    ScrollOffset = ScrollOffsetMax;
                }
                else
                {
                    SetValues();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// invalidates visual without recalculation the size 
        /// to update the numbers only
        /// </summary>
        public void SetValues()
        {
            // Dispatcher.Invoke runs the invalidation synchronously on the control's thread, so
            // callers on other threads can use this method.
            this.Dispatcher.Invoke(InvalidateVisual);
        }

        public void SetValuesWithResize()
        {
            // Rows are the item count divided by six, rounded up. For example, 13 items give 2
            // full rows plus one for the remainder, so 3 rows and a height of 48.
            var m_availableRows = (m_ViewModel.MappedItems.Count + m_ViewModel.MappedDryItems.Count)/m_Columns;
            if ((m_ViewModel.MappedItems.Count + m_ViewModel.MappedDryItems.Count) % m_Columns > 0)
            {
                m_availableRows++;
            }
            m_Rows = m_availableRows;
            // Height must be set on the control's own thread. m_Rows is set first so that the size
            // change this causes computes tiles from the new row count.
            Dispatcher.Invoke(
                () =>
                {
                    this.Height = m_availableRows*m_DefaultStepY;
                    return this.Height;
                });

            Dispatcher.Invoke(InvalidateVisual);
        }
        #endregion event handlers

        #region helper functions

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // For example, a 300 by 64 control with 4 rows gives 50-wide columns and 16-high rows,
            // so tiles of 49 by 15.
            double newWidth = this.ActualWidth / m_Columns;
            double newHeight = this.ActualHeight / m_Rows;
            mTileHeight = newHeight;
            mTileWidth = newHeight - 1;
            if (mTileWidth < 0)
            {
                mTileWidth = 0;
            }

            mTileAvailableWidth = newWidth;
            mTileAvailableHeight = mTileAvailableWidth - 1;
            if (mTileAvailableHeight < 0)
            {
                mTileAvailableHeight = 0;
            }

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (m_ViewModel == null ||
                (m_ViewModel.MappedItems == null && m_ViewModel.MappedDryItems == null) ||
                (mTileAvailableHeight == 0 || mTileWidth == 0))
            {
                return;
            }

            FormattedText textToDrawText;

            // An offset beyond the current maximum is drawn as zero for this render only; the
            // stored value is left unchanged.
            var scrollOffset = ScrollOffset;
            if (scrollOffset > ScrollOffsetMax)
            {
                scrollOffset = 0;
            }

            StartOfListReached = scrollOffset == 0;
            // For example, 25 items, 4 rows and offset 1 give (4 + 1) * 6 = 30, which is at least
            // 25, so the end is reached.
            EndOfListReached = ((m_Rows + scrollOffset)*6 >= m_ViewModel.MappedItems.Count + m_ViewModel.MappedDryItems.Count);
            for (int y = 0; y < m_Rows; y++)
            {
                for (int x = 0; x < m_Columns; x++)
                {
                    // Items fill the grid row by row. The break only leaves this row, but every
                    // later row breaks at once too, since its indexes are larger.
                    if ((y + scrollOffset) * m_Columns + x >= m_ViewModel.MappedItems.Count + m_ViewModel.MappedDryItems.Count)
                    {
                        break;
                    }

                    // Indexes below the mapped count are mapped items; the rest index into the dry
                    // list after subtracting that count.
                    if ((y + scrollOffset) * m_Columns + x < m_ViewModel.MappedItems.Count)
                    {
                        textToDrawText = new FormattedText(m_ViewModel.MappedItems[((y + scrollOffset) * m_Columns) + x].ToString(), System.Globalization.CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground);
                        textToDrawText.TextAlignment = System.Windows.TextAlignment.Center;
                        dc.DrawRoundedRectangle(m_RasterBrush, null,
                            new Rect(x*mTileAvailableWidth, y*mTileHeight,
                                mTileAvailableHeight,
                                mTileWidth),
                            3, 3);
                    }
                    else
                    {
                        textToDrawText =
                            new FormattedText(
                                m_ViewModel.MappedDryItems[((y + scrollOffset)*m_Columns) + x - m_ViewModel.MappedItems.Count].ToString(), System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, m_RasterBrush);
                        textToDrawText.TextAlignment = System.Windows.TextAlignment.Center;
                        // Inset by one pixel on each side so the two-pixel pen stroke, which is
                        // centred on the outline, stays inside the tile.
                        dc.DrawRoundedRectangle(null, m_BorderPen,
                            new Rect(x*mTileAvailableWidth + 1, y*mTileHeight + 1,
                                Math.Max(mTileAvailableHeight - 2, 0),
                                Math.Max(mTileWidth - 2, 0)),
                            3, 3);
                    }
                    // The x position is the tile's horizontal centre, which centre alignment
                    // needs; the y position leaves equal space above and below the text within the
                    // tile height.
                    dc.DrawText(textToDrawText,
                        new System.Windows.Point((x*mTileAvailableWidth) + (mTileAvailableHeight/2),
                            ((y*mTileHeight) + ((mTileWidth - textToDrawText.Height)/2))));
                }
            }
        }

        #endregion helper functions
    }
}
