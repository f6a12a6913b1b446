using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class MeterTextDisplayControl : UserControl
    {
    }
}
