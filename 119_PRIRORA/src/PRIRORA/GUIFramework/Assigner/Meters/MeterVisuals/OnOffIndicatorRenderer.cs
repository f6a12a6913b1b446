using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals
{
	/// <summary>
	/// Draws a filled rectangle with centred text whose brushes and text switch with an on/off
	/// state; formatted text is cached and rebuilt only when text, brushes or font change.
	/// </summary>
	public class OnOffIndicatorRenderer : Control, IHandlesOnOffIndicatorUpdates
	{
		//--

		private const double DefaultFontSize = 6.0;

		private bool _on;
		private Size _size;
		private string _onText;
		private string _offText;
		private FormattedText _onFormattedText;
		private FormattedText _offFormattedText;
		private double _fontSize;
		private Typeface _typeface;

		#region Brushes

		/// <summary>
		/// s_noBrush is Cyan, so an indicator given no brush shows a visible colour rather than
		/// nothing.
		/// </summary>
		private Brush _onBgndBrush = s_noBrush;
		private Brush _offBgndBrush = s_noBrush;
		private Brush _onTextBrush = s_noBrush;
		private Brush _offTextBrush = s_noBrush;
		#endregion

		public OnOffIndicatorRenderer()
		{
			_size     = new Size(0, 0);
			_typeface = new Typeface("Arial");
			_fontSize = DefaultFontSize;
		}
		//--

		#region IHandleOnOffIndicatorUpdates interface
		//--

		public void UpdateIndicatorState(bool on)
		{
			// Returning on an unchanged state avoids a redraw for repeated updates.
			if (_on == on)
				return;

			_on = on;
			InvalidateVisual();
		}

		/// <remarks>
		/// Any null brush is replaced by the default brush.
		/// </remarks>
		public void UpdateBrushes(Brush onBgndBrush, Brush offBgndBrush, Brush onTextBrush, Brush offTextBrush)
		{
			_onBgndBrush  = onBgndBrush  ?? s_noBrush;
			_offBgndBrush = offBgndBrush ?? s_noBrush;
			_onTextBrush  = onTextBrush  ?? s_noBrush;
			_offTextBrush = offTextBrush ?? s_noBrush;

			// update the cached formatted text

			UpdateFormattedText();
		}

		public void UpdateFontParameters(FontFamily family, FontWeight weight, FontStyle fontStyle, double fontSize)
		{
			// A null family or non-positive size is ignored and the previous font stays in use.
			if (family == null || fontSize <= 0.0)
				return;

			_fontSize  = fontSize;
			_typeface = new Typeface(family, fontStyle, weight, FontStretches.Normal);

			// update the cached formatted text

			UpdateFormattedText();
		}

		public void UpdateRenderDimensions(double width, double height)
		{
			// Negative sizes are ignored; zero is accepted and draws nothing visible.
			if (width < 0 || height < 0)
				return;

			// update the dimensions

			_size = new Size(width, height);

			RenderSize = _size;
			InvalidateVisual();
		}

		/// <summary>
		/// Used to update text rendering for the indicator system. 
		/// </summary>
		/// <param name="onText">
		/// The text rendered on the indicator when its state is on (non null, can be empty).
		/// </param>
		/// <param name="offText">
		/// The text rendered on the indicator when its state is off (non null, can be empty).
		/// </param>
		public void UpdateIndicatorText(string onText, string offText)
		{
			_onText = onText;
			_offText = offText;

			// update the cached formatted text

			UpdateFormattedText();
		}
		//--
		#endregion IHandleOnOffIndicatorUpdates interface


		private void UpdateFormattedText()
		{
			_onFormattedText = MakeFormattedText(_onText, _onTextBrush);
			_offFormattedText = MakeFormattedText(_offText, _offTextBrush);

			InvalidateVisual();
		}

		private FormattedText MakeFormattedText(string text, Brush textBrush)
		{
			// Null, empty or whitespace-only text yields no formatted text, and OnRender then
			// draws only the background.
			if (String.IsNullOrWhiteSpace(text))
				return null;

			// The DPI of this visual is used so text scales correctly; text built before the
			// control is in a tree uses the default DPI.
			var dpi = VisualTreeHelper.GetDpi(this);
			var dipPerPixel = dpi.PixelsPerDip;

			return new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, _typeface, _fontSize, textBrush, dipPerPixel)
							{ TextAlignment = TextAlignment.Center };
		}

		//--

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Determine which brush and text to use

			var textBrush   = _on ? _onTextBrush : _offTextBrush;
			var brush       = _on ? _onBgndBrush : _offBgndBrush;

			// draw the background

			drawingContext.DrawRectangle(brush, null, new Rect(new Point(0, 0), _size));

			// draw the on/off text

			var ftext = _on ? _onFormattedText : _offFormattedText;

			if (ftext != null)
			{
				// Determine the anchor point for the text that assures it is centered in the bounding rectangle
				// defined by the _size variable.

				ftext.SetForegroundBrush(textBrush);

				// The x position is the centre because TextAlignment.Center centres the text
				// around its origin point.
				double xpos = _size.Width / 2;
				// Only the height is subtracted here; e.g. a 20 high box with 8 high text gives
				// ypos 6.
				double ypos = (_size.Height - ftext.Height) / 2;

				drawingContext.DrawText(ftext, new Point(xpos, ypos));
			}
		}

		///
		/// DATA MEMBERS
		///

		/// <summary>
		///  A reusable "no brush" reference
		/// </summary>
		private static readonly Brush s_noBrush = Brushes.Cyan;
		//--
	}
}
