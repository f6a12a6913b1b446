using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Logicals
{
    /// <summary>
    /// A logical device: its slot and its inputs and outputs.
    /// </summary>
    public class LogicalDeviceViewModel : ViewModel
    {
        public LogicalDeviceViewModel(Slot logicalDeviceSlot, IEnumerable<LogicalDeviceIoViewModel> ios)
        {
            PriroraAssert.Assert(logicalDeviceSlot != null, "logicalDeviceSlot is null");

            AddChildren(Domain = new DomainViewModel(logicalDeviceSlot));
            Ios = new ReadOnlyObservableCollection<LogicalDeviceIoViewModel>(new ObservableCollection<LogicalDeviceIoViewModel>(ios));
            AddChildren(Ios);
        }

        public DomainViewModel Domain { get; }

        public ReadOnlyObservableCollection<LogicalDeviceIoViewModel> Ios { get; }
    }
}
