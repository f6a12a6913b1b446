/*
 * Exposes the operating levels a device supports together with one assignable control that carries
 * the current level. Both are built once in the constructor: the supported values are taken from
 * `OperatingLevels.Values`, and the `Value` control is created and registered as a child in the
 * same step.
 */
using System.Collections.ObjectModel;

using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    public sealed class CompensatedOperatingLevelViewModel : ContainerViewModel, IOperatingLevel
    {
        private readonly ReadOnlyObservableCollection<int> supportedValues;

        public CompensatedOperatingLevelViewModel()
        {
            // The values are copied into a new `ObservableCollection` at construction. Later
            // changes to `OperatingLevels.Values` do not reach this list, and callers cannot
            // change it through the read-only wrapper.
            supportedValues = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));
            // `Value` is assigned inside the `AddChildren` call, so the instance exposed by the
            // property is the same one registered as a child. The private setter is only used
            // here.
            AddChildren(Value = new RealAsIntAssignerControlViewModel());
        }

        public ReadOnlyObservableCollection<int> SupportedValues => supportedValues;

        private RealAsIntAssignerControlViewModel value;

        [AssignableControl("OperatingLevel", "SB_32_24.DeviceB.OperatingLevel")]
        public RealAsIntAssignerControlViewModel Value
        {
            get => this.value;
            private set => this.value = value;
        }
    }
}
