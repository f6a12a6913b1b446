using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' check box, which their styles and handlers pick out by its type.
    /// </summary>
    public class PriroraCheckBox : CheckBox
    {
    }
}
