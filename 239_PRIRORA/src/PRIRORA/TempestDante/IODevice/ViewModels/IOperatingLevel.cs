/*
 * Describes an operating level as a read-only observable list of supported ints plus a
 * RealAsIntAssignerControlViewModel Value; nothing in the interface ties Value to the entries of
 * SupportedValues.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.ObjectModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IOperatingLevel
    {
        ReadOnlyObservableCollection<int> SupportedValues { get; }
        RealAsIntAssignerControlViewModel Value { get; }
    }

}
