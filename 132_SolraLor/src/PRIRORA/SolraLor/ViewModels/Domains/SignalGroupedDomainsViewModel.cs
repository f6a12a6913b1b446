using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.UIFramework;

namespace PRIRORA.SolraLor.ViewModels.Domains
{
    /// <summary>
    /// Domains of one kind of signal, in the order they were chosen.
    /// </summary>
    public class SignalGroupedDomainsViewModel : ViewModel
    {
        public SignalGroupedDomainsViewModel(Signals signal, IEnumerable<DomainViewModel> domains)
        {
            Signal = signal;
            Domains = new ReadOnlyObservableCollection<DomainViewModel>(new ObservableCollection<DomainViewModel>(domains));
        }

        public Signals Signal { get; }

        public ReadOnlyObservableCollection<DomainViewModel> Domains { get; }
    }
}
