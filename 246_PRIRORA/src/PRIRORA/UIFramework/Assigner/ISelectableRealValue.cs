/*
 * Groups a primary real-value control, an LED switch for selecting it and a secondary real-value
 * control, with property change notification.
 */
using System.ComponentModel;

namespace PRIRORA.UIFramework.Assigner
{
    public interface ISelectableRealValue : INotifyPropertyChanged
    {
        RealAssignerControlViewModel RealValueViewModel { get; }

        LedSwitchAssignerControlViewModel SelectViewModel { get; }

        RealAssignerControlViewModel SecondaryRealValueViewModel { get; }
    }
}
