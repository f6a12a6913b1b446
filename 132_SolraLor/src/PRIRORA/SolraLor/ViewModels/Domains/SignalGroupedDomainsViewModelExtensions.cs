/*
 * Looks up the signal group a domain belongs to by matching signals.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.ViewModels.Domains
{
    public static class SignalGroupedDomainsViewModelExtensions
    {
        public static SignalGroupedDomainsViewModel GetSignalGroupForDomain(this IEnumerable<SignalGroupedDomainsViewModel> signalGroups, DomainViewModel domain)
        {
            // Returns the first group whose Signal equals domain.Signals, or the default when none
            // matches.
            return signalGroups.FirstOrDefault(group => group.Signal == domain.Signals);
        }
    }
}
