/*
 * Creates twelve input pins and twelve output pins, each set numbered 1 to 12, wraps each set in a
 * read-only observable collection, and adds every pin as a child of this container.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.ZenleLin.ViewModels
{
    public class GpioRangeVm : ContainerViewModel, IGpioRangeVm
    {
        public GpioRangeVm()
        {
            // Runs first because both AddChildren calls read the collections it fills.
            CreatePins();
            // The cast holds because CreatePins stores only GpiVm instances here.
            AddChildren(Gpis.Cast<GpiVm>());
            AddChildren(Gpos.Cast<GpoVm>());
        }

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IGpiVm> Gpis { get; private set; }
        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IGpoVm> Gpos { get; private set; }

        private void CreatePins()
        {
            Gpis = new ReadOnlyObservableCollection<IGpiVm>(new ObservableCollection<IGpiVm>(Enumerable.Range(1, 12).Select(number => new GpiVm { GpiNumber = number }).ToArray()));
            Gpos = new ReadOnlyObservableCollection<IGpoVm>(new ObservableCollection<IGpoVm>(Enumerable.Range(1, 12).Select(number => new GpoVm { GpoNumber = number }).ToArray()));
        }
    }
}
