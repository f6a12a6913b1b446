/*
 * Exposes a sequence of LED switch controls, with property change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Assigner
{
    public interface IHasLedSwitchViewModels : INotifyPropertyChanged
    {
        IEnumerable<LedSwitchAssignerControlViewModel> Switches { get; }
    }
}
