/*
 * Sizes a channel group container for normal or zoom mode and exposes its strips for selection.
 * The constructor applies the normal sizes because the zoom callback runs only when the value
 * changes. After that, each zoom change swaps height, width, margin and the wrap panel row
 * together.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen {
	public partial class ConfigListDriveConverter : ISelectionBank {

		private static readonly double s_overviewChannelGroupHeight = 196;
		private static readonly double s_overviewChannelGroupZoomModeHeight = 392;

		private static readonly double s_overviewChannelGroupWidth = 290;
		private static readonly double s_overviewChannelGroupZoomModeWidth = 580;

		/// <summary>
		/// The wrap panel row leaves 16 of the 196 group pixels in normal mode and 32 of 392 when
		/// zoomed, so every size doubles with zoom.
		/// </summary>
		private static readonly GridLength s_overviewChannelBarsWrapPanelRowGridLength = new GridLength(180, GridUnitType.Pixel);
		private static readonly GridLength s_overviewChannelBarsWrapPanelRowZoomModeGridLength = new GridLength(360, GridUnitType.Pixel);

        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(ConfigListDriveConverter), new PropertyMetadata(false,
				delegate (DependencyObject d, DependencyPropertyChangedEventArgs e) {
					((ConfigListDriveConverter)d).OnZoomModeChanged();
				} ));

		/// <summary>
		/// Evaluated lazily, so each enumeration reflects the wrap panel's current children and
		/// skips any child that is not a selection strip.
		/// </summary>
		System.Collections.Generic.IEnumerable<ISelectionStrip> ISelectionBank.Strips => _channelBarsWrapPanel.Children.OfType<ISelectionStrip>();

		public bool ZoomMode
		{
			get { return (bool)GetValue(ZoomModeProperty); }
			set { SetValue(ZoomModeProperty, value); }
		}

        private static readonly Thickness s_stdMargin = new Thickness(0.1);
        private static readonly Thickness s_zoomMargin = new Thickness(0.2);

		#region Overview Channel Group Setup

		/// <summary>
		/// C'tor.
		/// </summary>
		public ConfigListDriveConverter() {

			InitializeComponent();
			Height = s_overviewChannelGroupHeight;
			Width = s_overviewChannelGroupWidth;
			Margin = s_stdMargin;
			_channelBarsWrapPanelRow.Height = s_overviewChannelBarsWrapPanelRowGridLength;
		}
		#endregion Overview Channel Group Setup

		/// <summary>
		/// ZoomMode Handler.
		/// </summary>
		private void OnZoomModeChanged() {
			Height = ZoomMode ? s_overviewChannelGroupZoomModeHeight : s_overviewChannelGroupHeight;
			Width = ZoomMode ? s_overviewChannelGroupZoomModeWidth : s_overviewChannelGroupWidth;
			Margin = ZoomMode ? s_zoomMargin : s_stdMargin;
			_channelBarsWrapPanelRow.Height =
				ZoomMode ? s_overviewChannelBarsWrapPanelRowZoomModeGridLength : s_overviewChannelBarsWrapPanelRowGridLength;
		}
	}
}
