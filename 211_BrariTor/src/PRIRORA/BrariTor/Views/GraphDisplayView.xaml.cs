/*
 * A plain user-control base with two bindable brushes, LineColor and GraphColor, for templates or
 * derived views to use; it loads no markup of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.BrariTor.Views
{
    public class GraphDisplayView : UserControl
    {
        /// <summary>
        /// Both brushes default to Brushes.Transparent, so nothing is painted with them until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(Brush), typeof(GraphDisplayView), new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty GraphColorProperty =
            DependencyProperty.Register("GraphColor", typeof(Brush), typeof(GraphDisplayView), new PropertyMetadata(Brushes.Transparent));

        public Brush LineColor
        {
            get { return (Brush)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public Brush GraphColor
        {
            get { return (Brush)GetValue(GraphColorProperty); }
            set { SetValue(GraphColorProperty, value); }
        }

        public GraphDisplayView()
        {
        }
    }
}
