using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.HelperUserControls
{
    /// <summary>
    /// Individually Copyable Module of the Effects Control
    /// </summary>
    public partial class ProcessingModule : Module
    {
        /// <summary>
        /// This adds no members of its own, so all behaviour comes from Module and the XAML.
        /// </summary>
        public ProcessingModule()
        {
            InitializeComponent();
        }
    }
}
