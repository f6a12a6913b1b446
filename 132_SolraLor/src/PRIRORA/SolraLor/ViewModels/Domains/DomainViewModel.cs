using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Domains
{
    /// <summary>
    /// Shows one domain of the network: its name, the signals it carries, its sub-domains and
    /// whether it is online.
    /// </summary>
    public class DomainViewModel : ViewModel
    {
        public DomainViewModel(Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain is null");

            Domain = domain;
            domain.NetStatusChanged += OnNetStatusChanged;
        }

        public Domain Domain { get; }

        public string Name => Domain.Name;

        /// <summary>
        /// The signals the domain carries; none for a domain above the inputs and outputs.
        /// </summary>
        public Signals Signals => (Domain as ICarriesSignals)?.CarriedSignals ?? default(Signals);

        public IEnumerable<Domain> SubDomains => Domain.SubDomains;

        public bool IsOnline => Domain.NetStatus == NetworkStatus.Online;

        public event EventHandler IsOnlineChanged;

        private void OnNetStatusChanged(object sender, EventArgs e)
        {
            IsOnlineChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(IsOnline));
        }

        public override string ToString() => Domain.ToString();

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Domain.NetStatusChanged -= OnNetStatusChanged;
                    IsOnlineChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
