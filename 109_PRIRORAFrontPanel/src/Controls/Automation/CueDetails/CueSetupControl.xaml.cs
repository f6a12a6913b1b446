/*
 * Only loads its XAML layout; the control adds no behaviour of its own in code.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails;

/// <summary>
/// Interaction logic for CueSetupControl.xaml
/// </summary>
public partial class CueSetupControl : UserControl
{
    #region Construction
        
    public CueSetupControl()
    {
        InitializeComponent();
    }

    #endregion
}
