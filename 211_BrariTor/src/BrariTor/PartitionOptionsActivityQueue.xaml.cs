/*
 * Draws vertical frequency lines spread across the control's full width. Optional frequency labels
 * sit at the top and bottom of each line, and a column of scale texts runs along both side edges.
 * Setting GridVariableFrequency writes straight into the first entry of GridFrequencies and then
 * redraws. GridColor builds the translucent pen for the lines, while every label is drawn in
 * white. Pixel-snapping guidelines apply only to the lines, because they are popped before the
 * scale texts are drawn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrariTor {
	internal partial class PartitionOptionsActivityQueue : UserControl {
		Pen _gridPen;
		/// <summary>
		/// This is both the font size of every label and the vertical room kept for a label at the
		/// top and bottom edges.
		/// </summary>
		static readonly double s_textHeight = 10;

        public PartitionOptionsActivityQueue() {
			InitializeComponent();
			// These lists are per instance, because a list given as the metadata default would be
			// shared by every instance.
			this.SetValue(GridFrequenciesProperty, new System.Collections.Generic.List<PRIRORA.DisplayUtils.Frequency>());
			this.SetValue(GridScalesProperty, new System.Collections.Generic.List<PRIRORA.DisplayUtils.Scale>());
		}

		public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
			"GridColor", typeof(Brush), typeof(PartitionOptionsActivityQueue), new PropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(OnGridColorPropertyChanged)));

		/// <summary>
		/// The default is 1000.0; the callback runs only on changes, so the default itself is never
		/// copied into the list.
		/// </summary>
		public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register(
			"GridVariableFrequency", typeof(double), typeof(PartitionOptionsActivityQueue), new PropertyMetadata(1000.0, new PropertyChangedCallback(OnGridVariableFrequencysPropertyChanged)));

		public static readonly DependencyProperty GridFrequenciesProperty = DependencyProperty.Register(
			"GridFrequencies", typeof(System.Collections.Generic.List<PRIRORA.DisplayUtils.Frequency>), typeof(PartitionOptionsActivityQueue));

		public static readonly DependencyProperty GridScalesProperty = DependencyProperty.Register(
			"GridScales", typeof(System.Collections.Generic.List<PRIRORA.DisplayUtils.Scale>), typeof(PartitionOptionsActivityQueue));

		/// <summary>
		/// AffectsRender makes WPF re-run OnRender when either flag changes.
		/// </summary>
		public static readonly DependencyProperty ShowGridProperty = DependencyProperty.Register(
			"ShowGrid", typeof(bool), typeof(PartitionOptionsActivityQueue), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register(
			"ShowScale", typeof(bool), typeof(PartitionOptionsActivityQueue), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

		private static void OnGridColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
			PartitionOptionsActivityQueue d = (PartitionOptionsActivityQueue)source;
			d.FreeCondition((Brush)e.NewValue);
			// The new pen only shows after a redraw, hence the explicit invalidation.
			d.InvalidateVisual();
		}

		public Brush GridColor {
			get { return (Brush)GetValue(GridColorProperty); }
			set { SetValue(GridColorProperty, value); }
		}

		private static void OnGridVariableFrequencysPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
			PartitionOptionsActivityQueue g = (PartitionOptionsActivityQueue)source;
			// With an empty list the new value stays on the property, but nothing drawn changes.
			if (g.GridFrequencies.Count >= 1) {
				g.GridFrequencies[0].Value = (double)e.NewValue;
				g.InvalidateVisual();
			}
		}

		public double GridVariableFrequency {
			get { return (double)GetValue(GridVariableFrequencysProperty); }
			set { SetValue(GridVariableFrequencysProperty, value); }
		}

		public System.Collections.Generic.List<PRIRORA.DisplayUtils.Frequency> GridFrequencies {
			get { return (System.Collections.Generic.List<PRIRORA.DisplayUtils.Frequency>)GetValue(GridFrequenciesProperty); }
			set { SetValue(GridFrequenciesProperty, value); }
		}
		public System.Collections.Generic.List<PRIRORA.DisplayUtils.Scale> GridScales {
			get { return (System.Collections.Generic.List<PRIRORA.DisplayUtils.Scale>)GetValue(GridScalesProperty); }
		}
		public bool ShowGrid {
			get { return (bool)GetValue(ShowGridProperty); }
			set { SetValue(ShowGridProperty, value); }
		}
		public bool ShowScale {
			get { return (bool)GetValue(ShowScaleProperty); }
			set { SetValue(ShowScaleProperty, value); }
		}

		private void FreeCondition(Brush colore) {
			// Cloning gives an unfrozen copy, so setting Opacity to 0.7 does not throw on a frozen
			// brush such as those from Brushes and leaves the caller's brush untouched.
			Brush b = colore.Clone();
			b.Opacity = 0.7;

			_gridPen = new Pen(b, 1.0);
			_gridPen.Freeze();
		}

		protected override void OnRender(DrawingContext drawingContext) {
			base.OnRender(drawingContext);
			if(ShowGrid) {
				FormattedText formattedText;
				int i;
				// Count + 1 equal gaps spread the lines over the full width: width 300 with 5
				// frequencies gives step 50 and lines at 50, 100, 150, 200 and 250; an empty list
				// draws no line.
				double step = ActualWidth / (GridFrequencies.Count + 1);
				System.Windows.Media.GuidelineSet set = new System.Windows.Media.GuidelineSet();
				// Guidelines half the pen thickness past each line's x snap the 1-pixel lines onto
				// whole device pixels, so they stay sharp instead of blurring across two; 0.5 is
				// used when no pen exists yet.
				double offset = _gridPen == null ? 0.5 : _gridPen.Thickness / 2;

				for (i = 1; i < GridFrequencies.Count + 1; i++) {
					set.GuidelinesX.Add(step * i + offset);
				}
				drawingContext.PushGuidelineSet(set);

				i = 1;
				double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

				foreach (PRIRORA.DisplayUtils.Frequency freq in GridFrequencies) {
					drawingContext.DrawLine(_gridPen, new Point(step * i, 0), new Point(step * i, this.ActualHeight));

					if (ShowScale) {
						// The format "0" rounds to a whole number; values of 1000 and up are
						// divided by 1000 and get a literal k, so 2000 gives "2k".
						if (freq.Value < 1000) {
							formattedText = new FormattedText(freq.Value.ToString("0"), System.Globalization.CultureInfo.InvariantCulture,
								FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
						} else {
							formattedText = new FormattedText((freq.Value / 1000).ToString("0k"), System.Globalization.CultureInfo.InvariantCulture,
								FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);
						}
						formattedText.TextAlignment = System.Windows.TextAlignment.Right;
						// Right alignment ends each label 4 pixels left of its line, once at the
						// top and once s_textHeight above the bottom.
						drawingContext.DrawText(formattedText, new Point(step * i - 4, 0));
						drawingContext.DrawText(formattedText, new Point(step * i - 4, this.ActualHeight - s_textHeight));
					}
					i++;
				}
				// This ends the guideline set, so the scale texts below are not snapped.
				drawingContext.Pop();

				if (ShowScale) {
					double halftext = s_textHeight / 2;
					double tY = halftext;
					// The scale texts run from halftext down to ActualHeight - s_textHeight -
					// halftext: for height 220 and 5 scales the step is (220 - 10 - 10) / 4 = 50,
					// placing them at 5, 55, 105, 155 and 205.
					if (GridScales.Count > 1) {
						step = (this.ActualHeight - s_textHeight - 2 * halftext) / (GridScales.Count - 1);
					}
					else {
						// A single scale is drawn only once at halftext, so this step never moves
						// it; with no scales the loop draws nothing.
						step = this.ActualHeight - s_textHeight - 2 * halftext;
					}

					foreach (PRIRORA.DisplayUtils.Scale scale in GridScales) {
						formattedText = new FormattedText(scale.Value, System.Globalization.CultureInfo.InvariantCulture,
							FlowDirection.LeftToRight, new Typeface("Arial"), s_textHeight, Brushes.White, pixelsPerDip);

						// Each scale gets one FormattedText, drawn right-aligned 2 pixels in from
						// the right edge and left-aligned 2 pixels in from the left.
						formattedText.TextAlignment = System.Windows.TextAlignment.Right;
						drawingContext.DrawText(formattedText, new Point(this.ActualWidth - 2, tY));

						formattedText.TextAlignment = System.Windows.TextAlignment.Left;
						drawingContext.DrawText(formattedText, new Point(2, tY));

						tY += step; 
					}
				}
			}
		}
	}
}
