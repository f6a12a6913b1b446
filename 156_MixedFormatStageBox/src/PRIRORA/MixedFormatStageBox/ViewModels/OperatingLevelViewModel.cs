/*
 * Holds the operating level as an assignable integer control and publishes the list of levels it
 * supports.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using System.Collections.ObjectModel;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    public sealed class OperatingLevelViewModel : ContainerViewModel, IOperatingLevel
    {
        private readonly ReadOnlyObservableCollection<int> _supportedValues;

        public OperatingLevelViewModel()
        {
            // The list is copied once from OperatingLevels.Values when the object is built and
            // wrapped read-only, so callers cannot change it.
            _supportedValues = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));

            AddChildren(
                Value = new RealAsIntAssignerControlViewModel()
            );
        }

        public ReadOnlyObservableCollection<int> SupportedValues => _supportedValues;

        /// <summary>
        /// The control name "OperatingLevelValue" differs from its function name, which becomes
        /// "MixedFormatStageBox.Device.OperatingLevel".
        /// </summary>
        [AssignableDeviceControl("OperatingLevelValue", "OperatingLevel")]
        public RealAsIntAssignerControlViewModel Value { get; private set; }
    }
}
