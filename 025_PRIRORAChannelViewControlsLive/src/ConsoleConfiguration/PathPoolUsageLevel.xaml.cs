/*
 * Code-behind for a control that exposes two dependency properties so that a parent can set the
 * horizontal alignment and margin of the path usage statistics. By default the statistics align
 * right with a margin on the right side only.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for PathPoolUsageLevel.xaml
    /// </summary>
    public partial class PathPoolUsageLevel
    {
        public PathPoolUsageLevel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to HorizontalAlignment.Right when no value is set.
        /// </summary>
        public static readonly DependencyProperty PathUsageStatisticsHorizontalAlignmentProperty =
            DependencyProperty.Register("PathUsageStatisticsHorizontalAlignment", typeof (HorizontalAlignment), typeof (PathPoolUsageLevel), new UIPropertyMetadata(HorizontalAlignment.Right));
        public HorizontalAlignment PathUsageStatisticsHorizontalAlignment
        {
            get { return (HorizontalAlignment) GetValue(PathUsageStatisticsHorizontalAlignmentProperty); }
            set { SetValue(PathUsageStatisticsHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Thickness takes left, top, right and bottom in that order, so the default (0,0,20,0)
        /// leaves a 20-unit gap on the right side only.
        /// </summary>
        public static readonly DependencyProperty PathUsageStatisticsMarginProperty =
            DependencyProperty.Register("PathUsageStatisticsMargin", typeof(Thickness), typeof(PathPoolUsageLevel), new UIPropertyMetadata(new Thickness(0,0,20,0)));
        public Thickness PathUsageStatisticsMargin
        {
            get { return (Thickness) GetValue(PathUsageStatisticsMarginProperty); }
            set { SetValue(PathUsageStatisticsMarginProperty, value); }
        }
    }
}
