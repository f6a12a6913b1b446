using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' radio button, which their styles and handlers pick out by its type.
    /// </summary>
    public class PriroraRadioButton : RadioButton
    {
    }
}
