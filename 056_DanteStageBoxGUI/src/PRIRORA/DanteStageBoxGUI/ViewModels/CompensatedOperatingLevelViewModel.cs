/*
 * Exposes a device operating level as one integer control plus a read-only list of supported
 * levels. The list is filled once from DanteStageBox.OperatingLevels.Values at construction.
 */
using System.Collections.ObjectModel;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public sealed class CompensatedOperatingLevelViewModel : ContainerViewModel, IOperatingLevel
    {
        public CompensatedOperatingLevelViewModel()
        {
            // The values are copied into a new ObservableCollection, so later changes to
            // OperatingLevels do not show in SupportedValues; the read-only wrapper stops callers
            // from editing the copy.
            _valuesView = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(DanteStageBox.OperatingLevels.Values));
            AddChildren(Value = new RealAsIntAssignerControlViewModel());
        }

        public ReadOnlyObservableCollection<int> SupportedValues => _valuesView;

        [AssignableDeviceControl("OperatingLevelValue", "OperatingLevel")]
        public RealAsIntAssignerControlViewModel Value { get; private set; }

        private readonly ReadOnlyObservableCollection<int> _valuesView;
    }
}
