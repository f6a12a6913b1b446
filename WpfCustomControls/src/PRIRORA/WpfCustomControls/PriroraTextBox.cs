using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' text box, which their styles and handlers pick out by its type.
    /// </summary>
    public class PriroraTextBox : TextBox
    {
    }
}
