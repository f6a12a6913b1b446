/*
 * Draws a traffic-light meter as three colored rectangles that split the width evenly when
 * horizontal or the height when vertical. Orientation and size changes go through
 * NewImageryNeeded, which recomputes each rectangle's bounds. Brush and opacity changes only
 * update the stored per-rectangle state. OnRender then draws each rectangle with its own opacity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals
{
	public class TrafficLightMeterRenderer : Control, IHandlesTrafficLightMeterUpdates
	{
		private Orientation _orientation;
		private Size _size;
		private readonly ImageDriveConverter _topCircleInfo = new ImageDriveConverter();
		private readonly ImageDriveConverter _middleCircleInfo = new ImageDriveConverter();
		private readonly ImageDriveConverter _bottomCircleInfo = new ImageDriveConverter();

		
		public TrafficLightMeterRenderer()
		{
			// Aliased edges keep the rectangle borders crisp, with no anti-aliased blending where
			// the segments meet.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

			_orientation = Orientation.Vertical;
		}


		#region IHandleTrafficLightMeterUpdates interface
		//--

		public void UpdateOrientation(Orientation meterOrientation)
		{
			// An unchanged orientation returns early and skips the layout recompute.
			if (_orientation == meterOrientation)
				return;

			_orientation = meterOrientation;

			// update the imagery

			NewImageryNeeded();
		}

		public void UpdateMeterDimensions(double width, double height)
		{
			// Negative sizes are ignored and the previous size is kept. A zero size is accepted
			// and yields empty rectangles.
			if (width < 0 || height < 0)
				return;

			// update the dimensions

			_size = new Size(width, height);

			// update the imagery

			NewImageryNeeded();
		}

		public void UpdateRectangleBrushes(Brush closedBrush, Brush transitionBrush, Brush openBrush)
		{
			// Cloning the current value gives each segment its own brush snapshot, so later
			// changes to the caller's brushes do not alter what is drawn.
			_topCircleInfo.RenderBrush    = closedBrush.CloneCurrentValue();
			_middleCircleInfo.RenderBrush = transitionBrush.CloneCurrentValue();
			_bottomCircleInfo.RenderBrush = openBrush.CloneCurrentValue();

			InvalidateVisual();
		}

		public void UpdateRectangleOpacities(double closedOpacity, double transitionOpacity, double openOpacity)
		{
			// Opacity starts at 0 in ImageDriveConverter, so the segments draw invisibly until
			// this has been called.
			_topCircleInfo.Opacity    = closedOpacity;
			_middleCircleInfo.Opacity = transitionOpacity;
			_bottomCircleInfo.Opacity = openOpacity;

			InvalidateVisual();
		}
		//--
		#endregion IHandleTrafficLightMeterUpdates interface


		protected override void OnRender(DrawingContext dc)
		{
			// Each PushOpacity is paired with a Pop so the opacity applies to this one rectangle
			// only.
			dc.PushOpacity(_topCircleInfo.Opacity);
			dc.DrawRectangle(_topCircleInfo.RenderBrush, null, _topCircleInfo.Rectangle);
			dc.Pop();

			dc.PushOpacity(_middleCircleInfo.Opacity);
			dc.DrawRectangle(_middleCircleInfo.RenderBrush, null, _middleCircleInfo.Rectangle);
			dc.Pop();

			dc.PushOpacity(_bottomCircleInfo.Opacity);
			dc.DrawRectangle(_bottomCircleInfo.RenderBrush, null, _bottomCircleInfo.Rectangle);
			dc.Pop();
		}

		private void NewImageryNeeded()
		{
			if (_orientation == Orientation.Horizontal)
			{
				double xpos = 0;
				// For example, a width of 90 gives three segments 30 wide at x = 0, 30 and 60.
				double maxpos = _size.Width / 3;

				// create the left circle

				_topCircleInfo.Rectangle = new Rect(new Point(xpos, 0), GetImageDimensions());

				xpos += maxpos;

				// create the middle circle

				_middleCircleInfo.Rectangle = new Rect(new Point(xpos, 0), GetImageDimensions());

				xpos += maxpos;

				// create the right circle

				_bottomCircleInfo.Rectangle = new Rect(new Point(xpos, 0), GetImageDimensions());
			}
			else
			{
				double ypos = 0;
				double maxpos = _size.Height / 3;

				// create the top circle

				_bottomCircleInfo.Rectangle = new Rect(new Point(0, ypos), GetImageDimensions());

				ypos += maxpos;

				// create the middle circle

				_middleCircleInfo.Rectangle = new Rect(new Point(0, ypos), GetImageDimensions());

				ypos += maxpos;

				// create the bottom circle

				_topCircleInfo.Rectangle = new Rect(new Point(0, ypos), GetImageDimensions());
			}


			InvalidateVisual();
		}

		/// <summary>
		/// Returns one third of the size along the layout axis and the full size across it, shared
		/// by all three segments.
		/// </summary>
		private Size GetImageDimensions()
		{
			Size mr;

			if (_orientation == Orientation.Horizontal)
			{
				mr = new Size(_size.Width / 3, _size.Height);
			} 
			else
			{
				mr = new Size(_size.Width, _size.Height / 3);
			}
			return mr;
		}


		/// <summary>
		/// Holds the brush, bounds and opacity of one segment. It starts with an Aqua brush, an
		/// empty rectangle and opacity 0.
		/// </summary>
		private class ImageDriveConverter
		{
			
			public ImageDriveConverter()
			{
				RenderBrush = Brushes.Aqua;
				Rectangle = new Rect(0, 0, 0, 0);
			}

			public Brush RenderBrush { get; set; }
			public Rect Rectangle { get; set; }
			public double Opacity { get; set; }
		}
	}
}
