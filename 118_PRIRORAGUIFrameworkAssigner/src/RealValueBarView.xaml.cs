using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner
{
	[StyleTypedProperty(Property = nameof(BarStyle), StyleTargetType = typeof (PRIRORA.WpfCustomControls.PriroraProgressBar))]
	public partial class RealValueBarView : ContentControl
	{
        public RealValueBarView()
		{						
			InitializeComponent();			
		}
		/// <summary>
		/// The inner PriroraProgressBar binds its Style to this property by element name. Setting
		/// BarStyle restyles the bar, and while it is null the bar keeps its default style.
		/// </summary>
		public static readonly DependencyProperty BarStyleProperty =
			DependencyProperty.Register(nameof(BarStyle), typeof (Style), typeof (RealValueBarView));
		public Style BarStyle
		{
			get => (Style) GetValue(BarStyleProperty);
			set => SetValue(BarStyleProperty, value);
		}
	}
}
