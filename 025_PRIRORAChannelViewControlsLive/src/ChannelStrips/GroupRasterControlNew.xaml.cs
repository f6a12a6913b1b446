/*
 * Draws a six-column grid of rounded cells, one cell per item from two lists in the view model.
 * Items get filled cells with text in the control's Foreground, and DryItems follow them with
 * outlined cells whose text uses the raster brush. When either list raises DisplayChanged, the row
 * count and the control's height are worked out again. The size change then updates the cached
 * cell sizes, and OnRender draws from those values. The view model comes from DataContext, and the
 * list subscriptions move with it when DataContext changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// A GroupRaster control that has a number of options for displaying it's items
    /// </summary>
    public partial class GroupRasterControlNew : UserControl
    {
        /// <summary>
        /// Row and column pitch plus the drawn cell size, cached by OnRenderSizeChanged for
        /// OnRender; each cell is one unit smaller than its pitch, which leaves a gap between
        /// cells.
        /// </summary>
        private double rowHeight;
        private double columnWidth;
        private double rasterRectWidth;
        private double rasterRectHeight;

        private const int m_Columns = 6;
        /// <summary>
        /// Row count, kept in step with the item total by SetValuesWithResize; it is 4 until the
        /// first recount.
        /// </summary>
        private int pRows = 4;
		/// <summary>
		/// Height given to each row when the control sets its own height.
		/// </summary>
		private const double m_DefaultStepY = 16;

        private global::ChannelView.ViewModels.Live.Common.GroupRasterControlViewModel pViewModel;

        /// <summary>
        /// The same brush fills the Items cells and draws both the DryItems text and their
        /// outlines.
        /// </summary>
        private RadialGradientBrush pBrush;
	    private Pen pPen;

        public GroupRasterControlNew()
        {
            InitializeComponent();

            // Get the brush and pen for drawing with
            pBrush = (RadialGradientBrush)Application.Current.FindResource("RasterRectangleBrush");
            pPen = new Pen(pBrush, 2);

            // A frozen pen can no longer be changed, so WPF can render it without tracking
            // changes.
            if (pPen.CanFreeze)
            {
                pPen.Freeze();
            }

			// Hook up the listener for the new VM
		    DataContextChanged += DataContextFirstSet;
        }

        private void DataContextFirstSet(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Set the viewModel if the VM is legit
            global::ChannelView.ViewModels.Live.Common.GroupRasterControlViewModel vm;
            // Detach from the previous view model so changes to its lists no longer redraw this
            // control.
            global::ChannelView.ViewModels.Live.Common.GroupRasterControlViewModel oldVm = e.OldValue as global::ChannelView.ViewModels.Live.Common.GroupRasterControlViewModel;
            if (oldVm != null)
            {
                oldVm.Items.DisplayChanged -= UpdateLocalList;
                oldVm.DryItems.DisplayChanged -= UpdateLocalList;
            }
            if ((vm = DataContext as global::ChannelView.ViewModels.Live.Common.GroupRasterControlViewModel) != null)
            {
                pViewModel = vm;
                vm.Items.DisplayChanged += UpdateLocalList;
                vm.DryItems.DisplayChanged += UpdateLocalList;
            }
        }

        private void UpdateLocalList(object sender, EventArgs e)
        {
            this.SetValuesWithResize();
        }

        // Handle intial render
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }

	    public void SetValues( int selection, List<int> items )
		{
            InvalidateVisual(); 
		}

        public void SetValuesWithResize( )
        {
			// Rows are the item total divided by 6, rounded up: 7 Items plus 3 DryItems is 10, and
			// 10/6 is 1 with remainder 4, so there are 2 rows and a height of 32.
			int rows = ( pViewModel.Items.CurrentValue.Count + pViewModel.DryItems.CurrentValue.Count )/m_Columns;
			if ( ( pViewModel.Items.CurrentValue.Count + pViewModel.DryItems.CurrentValue.Count )%m_Columns > 0 )
				++rows;
			pRows = rows;

			// Setting Height causes a size change, so OnRenderSizeChanged recomputes the cell
			// sizes for the new row count.
			this.Height = rows*m_DefaultStepY;

            InvalidateVisual();
        }

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged( sizeInfo );

			// Recalculate variables for OnRender()
			rowHeight = this.ActualHeight/pRows;
			// With ActualHeight 32 and 2 rows, rowHeight is 16 and cells are 15 high; a width of
			// 120 gives 20-wide columns and 19-wide cells. The clamps keep very small sizes from
			// going negative.
			rasterRectHeight = rowHeight - 1;
			if (rasterRectHeight < 0) rasterRectHeight = 0;

			columnWidth = this.ActualWidth/m_Columns;
			rasterRectWidth = columnWidth - 1;
			if (rasterRectWidth < 0) rasterRectWidth = 0;

            this.InvalidateVisual();
		}

		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			// Nothing is drawn until there is a view model and a non-zero cell size has been
			// computed.
			if ( pViewModel == null || ( ( pViewModel.Items.CurrentValue == null ) && ( pViewModel.DryItems.CurrentValue == null ) ) || ( rasterRectWidth == 0 || rasterRectHeight == 0 ) )
				return;

            // Draw the text in the channel strips
			FormattedText text;

			for ( int row = 0; row < pRows; ++row )
			{
				for ( int col = 0; col < m_Columns; ++col )
				{
					// Items and DryItems form one sequence laid out row by row; the inner loop
					// stops at the first index past its end.
					if ( row*m_Columns + col >= pViewModel.Items.CurrentValue.Count + pViewModel.DryItems.CurrentValue.Count )
						break;

					// With 7 Items, the cell at row 1, column 2 has index 8, which is past the
					// Items, so it shows DryItems[1].
					if ( row*m_Columns + col < pViewModel.Items.CurrentValue.Count )
					{
						text = new FormattedText(pViewModel.Items.CurrentValue[row*m_Columns + col].ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, 
                                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground ) ;
						text.TextAlignment = TextAlignment.Center;

						// Draw the filled rectangle behind the text
						drawingContext.DrawRoundedRectangle( pBrush, null, new Rect( (double)col*columnWidth, (double)row*rowHeight, rasterRectWidth, rasterRectHeight),
                                                            3, 3);
                    }
					else
					{
						// DryItems are indexed by subtracting the Items count; the outline is
						// inset by 1 on each side, with its size clamped at 0, so the 2-wide pen
						// stays inside the cell.
						text = new FormattedText(pViewModel.DryItems.CurrentValue[row*m_Columns + col - pViewModel.Items.CurrentValue.Count].ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, 
                                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, pBrush ) ;
						text.TextAlignment = TextAlignment.Center;

						// Draw the surrounding rectangle
						drawingContext.DrawRoundedRectangle( null, pPen, new Rect( (double)col*columnWidth + 1, (double)row*rowHeight + 1, Math.Max(rasterRectWidth - 2, 0),
																					Math.Max(rasterRectHeight - 2, 0)), 3, 3);
					}
                    // Centre alignment makes this x the text's midpoint, half a cell in from the
                    // column's left edge, and y centres the text's height within the cell.
                    drawingContext.DrawText(text, new Point((double)col*columnWidth + rasterRectWidth/2, (double)row*rowHeight + (rasterRectHeight-text.Height)/2));
                }
			}
		}
    }
}
