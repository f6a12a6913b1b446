using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' progress bar (118's real value bar), which their styles pick out by its type.
    /// </summary>
    public class PriroraProgressBar : ProgressBar
    {
    }
}
