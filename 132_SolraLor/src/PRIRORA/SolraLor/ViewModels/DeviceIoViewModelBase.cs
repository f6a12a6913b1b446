using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;

namespace PRIRORA.SolraLor.ViewModels
{
    /// <summary>
    /// The inputs or the outputs of a device: the domain they sit under and the domains that can
    /// be routed.
    /// </summary>
    public abstract class DeviceIoViewModelBase : ViewModel
    {
        public abstract string Name { get; }

        public DomainViewModel ParentDomain { get; protected set; }

        public ReadOnlyObservableCollection<IoManagementDomainViewModel> RoutableDomains { get; protected set; }
    }
}
