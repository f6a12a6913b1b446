/*
 * Exposes an OwnerName label display, a LocalOwnership enum assigner over OwnershipState from the
 * JalveVik.Ownership namespace and a LocalOwnershipSwitch LED switch, with INotifyPropertyChanged
 * for change notices.
 */
using System.ComponentModel;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IOwnership : INotifyPropertyChanged
    {
        LabelDisplayViewModel OwnerName { get; }
        EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; }
        LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; }
    }
}
