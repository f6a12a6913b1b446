/*
 * Requires change notification through INotifyPropertyChanged and exposes a get-only IOwnership
 * for the object.
 */
using System.ComponentModel;
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IOwnable : INotifyPropertyChanged
    {
        IOwnership Ownership { get; }
    }
}
