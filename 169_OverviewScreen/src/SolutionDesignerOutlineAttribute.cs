/*
 * A group container that sizes itself and its variableCache row to fixed standard or zoomed
 * values, each zoomed value double the standard one, and reports the ISelectionStrip children of
 * windowCount as its selection strips.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelGroup.xaml
    /// </summary>
    public partial class SolutionDesignerOutlineAttribute : UserControl, ISelectionBank
    {
        static readonly Thickness s_stdMargin = new Thickness(0.1);
        static readonly Thickness s_zoomMargin = new Thickness(0.2);

        static readonly double s_overviewChannelGroupHeight = 196;
        static readonly double s_overviewChannelGroupZoomModeHeight = 392;
        static readonly double s_overviewChannelGroupWidth = 290;
        static readonly double s_overviewChannelGroupZoomModeWidth = 580;

        static readonly GridLength s_overviewChannelBarsWrapPanelRowGridLength = new GridLength(180, GridUnitType.Pixel);
        static readonly GridLength s_overviewChannelBarsWrapPanelRowZoomModeGridLength = new GridLength(360, GridUnitType.Pixel);

        /// <summary>
        /// The change callback reruns UpdateZoomMode; it does not run for the default false, so the
        /// constructor applies the standard sizes itself.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (bool), typeof (SolutionDesignerOutlineAttribute), new PropertyMetadata(false, (o, e) => ((SolutionDesignerOutlineAttribute) o).UpdateZoomMode()));

        /// <summary>
        /// Evaluated anew on each enumeration, so strips added or removed later are seen and
        /// children that are not strips are skipped.
        /// </summary>
        IEnumerable<ISelectionStrip> ISelectionBank.Strips => windowCount.Children.OfType<ISelectionStrip>();

        public bool ZoomMode
        {
            get { return (bool) GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public SolutionDesignerOutlineAttribute()
        {
            InitializeComponent();
            Height = s_overviewChannelGroupHeight;
            Width = s_overviewChannelGroupWidth;
            Margin = s_stdMargin;
            variableCache.Height = s_overviewChannelBarsWrapPanelRowGridLength;
        }

        /// <summary>
        /// Zoomed gives 580 by 392 with a 360 row and 0.2 margin; standard gives 290 by 196 with a
        /// 180 row and 0.1 margin.
        /// </summary>
        void UpdateZoomMode()
        {
            Height = ZoomMode ? s_overviewChannelGroupZoomModeHeight : s_overviewChannelGroupHeight;
            Width = ZoomMode ? s_overviewChannelGroupZoomModeWidth : s_overviewChannelGroupWidth;
            Margin = ZoomMode ? s_zoomMargin : s_stdMargin;
            variableCache.Height = ZoomMode ? s_overviewChannelBarsWrapPanelRowZoomModeGridLength : s_overviewChannelBarsWrapPanelRowGridLength;
        }
    }
}
