using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// The base of the meter text displays (FsMeterTextDisplay, FenledexMeterTextDisplay): a user control
    /// that shows a meter's level as text.
    /// </summary>
    public class MeterTextDisplayControl : UserControl
    {
    }
}
