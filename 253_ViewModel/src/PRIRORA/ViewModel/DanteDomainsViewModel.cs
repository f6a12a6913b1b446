/*
 * Groups ten child view models for Dante domain settings and status, registers them as children on
 * construction, and binds each to a name under the "DanteDomains." prefix when loaded into an
 * assigner scope. RequestSetSelectedDomain hands a domain name to the SelectedDomain control,
 * separate from the loading path.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel
{
    public class DanteDomainsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public DanteDomainsViewModel()
        {
            // Property initializers run before the constructor body, so every instance passed here
            // already exists; a new property not added here is not registered as a child.
            AddChildren(DdmNameOrIpAddress, DdmPort, DomainHandlerState, DomainHandlerStateDescription,
                UserName, UserPassword, AvailableDomains, SelectedDomain, CurrentDomain, AttemptReconnection);
        }

        public ValueDisplayStringViewModel DdmNameOrIpAddress { get; } = new ValueDisplayStringViewModel();
        public ValueDisplayStringViewModel DdmPort { get; } = new ValueDisplayStringViewModel();
        public LedAssignerControlViewModel DomainHandlerState { get; } = new LedAssignerControlViewModel();
        public ValueDisplayStringViewModel DomainHandlerStateDescription { get; } = new ValueDisplayStringViewModel();
        public ValueDisplayStringViewModel UserName { get; } = new ValueDisplayStringViewModel();
        public ValueDisplayStringViewModel UserPassword { get; } = new ValueDisplayStringViewModel();
        public StringListAssignerControlViewModel AvailableDomains { get; } = new StringListAssignerControlViewModel();
        public StringAssignerControlViewModel SelectedDomain { get; } = new StringAssignerControlViewModel();
        public StringAssignerControlViewModel CurrentDomain { get; } = new StringAssignerControlViewModel();
        public LedSwitchAssignerControlViewModel AttemptReconnection { get; } = new LedSwitchAssignerControlViewModel();

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The using block disposes the extended scope as soon as building finishes. Keys come
            // from nameof, so renaming a property also changes the name it gets in the scope.
            // Listing the same control twice would make the dictionary initializer throw.
            using (var scope = assignerScope.Extend("DanteDomains."))
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { DdmNameOrIpAddress, nameof(DdmNameOrIpAddress) },
                    { DdmPort, nameof(DdmPort) },
                    { DomainHandlerState, nameof(DomainHandlerState) },
                    { DomainHandlerStateDescription, nameof(DomainHandlerStateDescription) },
                    { UserName, nameof(UserName) },
                    { UserPassword, nameof(UserPassword) },
                    { AvailableDomains, nameof(AvailableDomains) },
                    { SelectedDomain, nameof(SelectedDomain) },
                    { CurrentDomain, nameof(CurrentDomain) },
                    { AttemptReconnection, nameof(AttemptReconnection) }
                });
        }

        public void RequestSetSelectedDomain(string domainName)
        {
            // The name is passed on unchanged, null included.
            SelectedDomain.Send(domainName);
        }
    }
}
