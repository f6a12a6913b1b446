/*
 * Code-behind that only calls InitializeComponent to build the control from its XAML; it declares
 * no handlers, fields or properties of its own.
 */
using System.Windows.Controls;
using JetBrains.Annotations;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
    /// <summary>
    /// Interaction logic for SpacemapView.xaml
    /// </summary>
    public partial class SpacemapView : UserControl
    {
        public SpacemapView()
        {
            InitializeComponent();
        }
    }
}
