/*
 * Code-behind for a graph view that exposes an IsMini flag derived from its own height.
 */
using System.Windows.Controls;
using System.Windows;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
    public partial class ThetaPanGraphView : UserControl
    {
        public static readonly DependencyProperty IsMiniProperty = DependencyProperty.Register("IsMini", typeof(bool), typeof(ThetaPanGraphView), new PropertyMetadata(false));

        public bool IsMini { get { return (bool)GetValue(IsMiniProperty); } set { SetValue(IsMiniProperty, value); } }

        public ThetaPanGraphView()
        {
            InitializeComponent();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any height under 100 marks the view as mini, so 99 sets true and 100 sets false, and
            // every size change recomputes the flag.
            IsMini = ActualHeight < 100;
        }
    }
}
