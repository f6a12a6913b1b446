/*
 * Code-behind with no members beyond the constructor, which loads the XAML defining the panel's
 * content and behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.Effects.ViewModels;
using System.Windows.Media.Animation;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class MasterPanel : UserControl
    {
        public MasterPanel()
        {
            InitializeComponent();
        }
    }
}
