using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;

namespace PRIRORA.SolraLor.ViewModels
{
    /// <summary>
    /// A device: its domain and its inputs and outputs.
    /// </summary>
    public abstract class DeviceViewModelBase<TDeviceIo> : ViewModel
        where TDeviceIo : DeviceIoViewModelBase
    {
        public DomainViewModel DeviceDomain { get; protected set; }

        public ReadOnlyObservableCollection<TDeviceIo> Inputs { get; protected set; }

        public ReadOnlyObservableCollection<TDeviceIo> Outputs { get; protected set; }
    }
}
