using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.HelperUserControls
{
    /// <summary>
    /// Individually copyable order number control
    /// </summary>
    public partial class ProcessingOrderNumber : OrderNumber
    {
        /// <summary>
        /// This adds no members of its own, so the layout depends on OrderNumber, including
        /// c_blindZone.
        /// </summary>
        public ProcessingOrderNumber()
        {
            InitializeComponent();
        }
    }
}
