/*
 * Offers the device operating level as an integer control and lists the levels it may take, taken
 * from OperatingLevels.Values when the view model is built.
 */
using System.Collections.ObjectModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
    public sealed class OperatingLevelViewModel : ContainerViewModel, IOperatingLevel
    {
        readonly ReadOnlyObservableCollection<int> m_OperatingLevels;

        public OperatingLevelViewModel()
        {
            // The values are copied once into a new collection and wrapped read-only, so callers
            // cannot change SupportedValues and it does not follow later changes to the source.
            m_OperatingLevels = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));
            AddChildren(new ViewModel[]
            {
                Value = new RealAsIntAssignerControlViewModel()
            });
        }

        public ReadOnlyObservableCollection<int> SupportedValues => m_OperatingLevels;

        [AssignableControl("OperatingLevel", "SB_32_24.DeviceA.OperatingLevel")]
        public RealAsIntAssignerControlViewModel Value { get; private set; }
    }
}
