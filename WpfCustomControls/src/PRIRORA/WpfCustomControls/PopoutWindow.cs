using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A pop-out panel that stands over the screen it belongs to and hosts content (a bank or DAW
    /// selector). It opens and closes through its Visibility, which its views bind to the button
    /// that calls it; derived windows hide themselves when the user turns elsewhere.
    /// </summary>
    public class PopoutWindow : ContentControl
    {
    }
}
