/*
 * Builds the meter bar from its XAML and switches it to aliased edge rendering, so its edges are
 * drawn without anti-aliasing.
 */
using System.Windows.Media;

using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for ReferenceInvoker.xaml
    /// </summary>
    internal partial class ReferenceInvoker : CompressorMeterBar
    {
        public ReferenceInvoker()
        {
            InitializeComponent();
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
    }
}
