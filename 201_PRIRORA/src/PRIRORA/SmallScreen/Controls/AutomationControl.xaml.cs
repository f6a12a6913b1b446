/*
 * Code-behind for a small-screen control whose constructor only builds the XAML-defined visual
 * tree and adds no behaviour of its own.
 */
using System.Windows;

using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ViewModels;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for AutomationControl.xaml
    /// </summary>
    public partial class AutomationControl
    {
        public AutomationControl()
        {
            InitializeComponent();
        }
    }
}
