using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A bar showing how far a value has reached between its minimum and maximum, or, when
    /// indeterminate, that work goes on.
    /// </summary>
    public class UsageLevelBar : ProgressBar
    {
    }
}
