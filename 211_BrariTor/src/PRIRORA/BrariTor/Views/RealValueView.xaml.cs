/*
 * Exposes a LongLegend string on the view as a dependency property, so XAML can bind or style it.
 * It defaults to an empty string rather than null.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
	public partial class RealValueView : UserControl
	{
		public static readonly DependencyProperty LongLegendProperty =
			DependencyProperty.Register("LongLegend", typeof(string), typeof(RealValueView), new PropertyMetadata(string.Empty));

		public RealValueView()
		{}

		public string LongLegend
		{
			get { return (string) GetValue(LongLegendProperty); }
			set { SetValue(LongLegendProperty, value); }
		}
	}
}
