/*
 * Exposes a current value name, its valid names as a read-only observable collection and whether
 * selection is enabled. It also accepts requests to set the value by name.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.UIFramework.Assigner
{
    public interface IValueNameDisplayAndSelection
    {
        string ValueName { get; }

        ReadOnlyObservableCollection<string> ValidValueNames { get; }

        bool SelectionEnabled { get; }

        void RequestSetValue(string stringValueName);
    }
}
