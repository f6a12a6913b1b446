/*
 * Code-behind for a XAML control; its constructor builds the control from its markup.
 */
namespace PRIRORA.SetupMenu.Controls.Live;

public partial class PathLinkPanel
{
    public PathLinkPanel()
    {
        InitializeComponent();
    }
}
