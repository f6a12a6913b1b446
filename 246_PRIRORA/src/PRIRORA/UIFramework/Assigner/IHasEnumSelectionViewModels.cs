/*
 * Exposes a sequence of enum value-name controls, with property change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Assigner
{
    public interface IHasEnumSelectionViewModels : INotifyPropertyChanged
    {
        IEnumerable<GenericEnumValueNameAssignerControlViewModel> EnumSelections { get; }
    }
}
