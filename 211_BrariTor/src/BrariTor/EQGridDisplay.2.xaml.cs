/*
 * Draws a grid behind the control. It draws a horizontal centre line and one vertical line for
 * each entry in GridFrequencies. When ShowScale is set, it also writes frequency labels above and
 * below each line, plus even marks from 2 to 20 above and below the centre on both sides. Setting
 * GridColor rebuilds the frozen pens that OnRender strokes with. The grid is inset from each edge
 * by half of EQThumbSize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.DisplayUtils;

namespace BrariTor { 
	/// <summary>
	/// Interaction logic for EQGridDisplay.xaml
	/// </summary>
	internal partial class TeltanexLayoutActivityQueue : UserControl {
		/// <summary>
		/// Stroke for the centre line and the vertical grid lines; ConnectEmulator rebuilds it from
		/// GridColor.
		/// </summary>
		Pen _gridPen;
		Pen _thumbPen;

		public TeltanexLayoutActivityQueue() {
			this.InitializeComponent();
			// Each instance gets its own list here, because a list given as the metadata default
			// would be shared by every instance; with no public setter, callers fill this list
			// rather than replace it.
			this.SetValue(GridFrequenciesProperty, new System.Collections.Generic.List<Frequency>());
		}

		public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
			"GridColor", typeof(Brush), typeof(TeltanexLayoutActivityQueue), new PropertyMetadata(Brushes.Transparent, OnGridColorPropertyChanged));

		/// <summary>
		/// Room in pixels kept clear at the edges, 22 by default; half of it insets the grid on
		/// every side.
		/// </summary>
		public static readonly DependencyProperty EQThumbSizeProperty = DependencyProperty.Register(
			"EQThumbSize", typeof(int), typeof(TeltanexLayoutActivityQueue), new PropertyMetadata(22));

		public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(
			"GridFrequencies", typeof(System.Collections.Generic.List<Frequency>), typeof(TeltanexLayoutActivityQueue));

		public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
			"ShowGrid", typeof(bool), typeof(TeltanexLayoutActivityQueue), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
			"ShowScale", typeof(bool), typeof(TeltanexLayoutActivityQueue), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Freezing makes each pen read-only, so WPF need not track changes when OnRender draws
		/// with it again and again.
		/// </summary>
		private void ConnectEmulator(Brush colore) {
			_gridPen = new Pen(colore, 1.0);
			_gridPen.Freeze();
			_thumbPen = new Pen(colore, 1.0);
			_thumbPen.Freeze();
		}

		/// <summary>
		/// WPF calls this on each change of GridColor, and it hands the new brush to
		/// ConnectEmulator.
		/// </summary>
		private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
			TeltanexLayoutActivityQueue d = (TeltanexLayoutActivityQueue)source;
			d.ConnectEmulator((Brush)e.NewValue);
		}

		public Brush GridColor {
			get { return (Brush)GetValue(GridColorProperty); }
			set { SetValue(GridColorProperty, value); }
		}

		public int EQThumbSize {
			get { return (int)GetValue(EQThumbSizeProperty); }
			set { SetValue(EQThumbSizeProperty, value); }
		}

		public System.Collections.Generic.List<Frequency> GridFrequencies {
			get { return (System.Collections.Generic.List<Frequency>)GetValue(GridFrequenciesProperty); }
		}

		public bool ShowGrid {
			get { return (bool)GetValue(ShowGridProperty); }
			set { SetValue(ShowGridProperty, value); }
		}

		public bool ShowScale {
			get { return (bool)GetValue(ShowScaleProperty); }
			set { SetValue(ShowScaleProperty, value); }
		}

		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);
			if (ShowGrid) {
				// The width minus the thumb is split into 11 equal steps: width 242 and thumb 22
				// give a step of 20, so the first line falls at 20 + 11 = 31.
				double spazio = (this.ActualWidth - this.EQThumbSize) / 11;
				double x;

				// This is integer division: a thumb of 22 gives 11, and a thumb of 23 also gives
				// 11.
				double offsetX = this.EQThumbSize / 2;
				double offsetY = this.ActualHeight / 2;

				FormattedText formattedText;

				int i = 1;
				double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

				// The horizontal centre line spans the inset width.
				dc.DrawLine(_gridPen, new Point(offsetX, this.ActualHeight / 2), new Point(this.ActualWidth - offsetX, this.ActualHeight / 2));

				foreach (Frequency freq in GridFrequencies) {
					x = spazio * i;
					i++;
					// Each vertical line runs from offsetX down to ActualHeight - offsetX, so
					// offsetX serves as the vertical inset too.
					dc.DrawLine(_gridPen, new Point(x + offsetX, offsetX), new Point(x + offsetX, this.ActualHeight - offsetX));

					if (ShowScale) {
						// Values under 1000 print as they are; larger ones are divided by 1000 and
						// get a literal " K", so 2000 gives "2 K".
						if (freq.Value < 1000) {
							formattedText = new FormattedText(freq.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture,
								FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
						} else {
							formattedText = new FormattedText((freq.Value / 1000).ToString("0 K"), System.Globalization.CultureInfo.InvariantCulture,
								FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);
						}
						// Right alignment ends the label at the line's x; the same text is drawn
						// above the top end and again at the bottom end.
						formattedText.TextAlignment = System.Windows.TextAlignment.Right;
						dc.DrawText(formattedText, new Point(x + offsetX, offsetX - 10));
						dc.DrawText(formattedText, new Point(x + offsetX, ActualHeight - offsetX));
					}
				}

				if (ShowScale) {
					// Unit step for the marks: for height 200 and offsetX 11 it is (200 - 11) / 40
					// = 4.725, so mark 20 sits 94.5 above and below the centre.
					x = (ActualHeight - offsetX) / 40;

					for (i = 2; i <= 20; i += 2) {
						formattedText = new FormattedText(i.ToString(), System.Globalization.CultureInfo.InvariantCulture,
							FlowDirection.LeftToRight, new Typeface("Arial"), 10, GridColor, pixelsPerDip);

						formattedText.TextAlignment = System.Windows.TextAlignment.Right;
						dc.DrawText(formattedText, new Point(offsetX, offsetY - i * x));
						// Marks below the centre are raised by the text height, so the text ends
						// at its point rather than starting there.
						dc.DrawText(formattedText, new Point(offsetX, offsetY + i * x - formattedText.Height));

						// The same FormattedText is reused: right-aligned against the left inset,
						// then left-aligned from the right inset.
						formattedText.TextAlignment = System.Windows.TextAlignment.Left;
						dc.DrawText(formattedText, new Point(this.ActualWidth - offsetX, offsetY - i * x));
						dc.DrawText(formattedText, new Point(this.ActualWidth - offsetX, offsetY + i * x - formattedText.Height));
					}
				}
			}
		}
	}
}
