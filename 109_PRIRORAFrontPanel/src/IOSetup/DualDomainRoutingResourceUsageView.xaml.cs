/*
 * Code-behind for a headered content control. Its layout and bindings live in the XAML, which the
 * constructor loads.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DualDomainRoutingResourceUsageView.xaml
    /// </summary>
    public partial class DualDomainRoutingResourceUsageView : HeaderedContentControl
    {
        public DualDomainRoutingResourceUsageView()
        {
            InitializeComponent();
        }
    }
}
