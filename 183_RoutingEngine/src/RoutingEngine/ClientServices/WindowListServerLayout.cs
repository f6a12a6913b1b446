/*
 * Handles a batch of domain registration events by rebuilding the session's result set and
 * re-sending the results under the outermost affected addresses. The event addresses are sorted by
 * QualifiedTo and turned into domains through the result set that exists before the rebuild. They
 * then go through ToolboxOptionsServerLayout.LoadPage, and the resulting addresses are
 * de-duplicated. Any address nested by another one in the list is dropped. Session.RemoveDevice
 * then supplies the updated result set, and every result under the remaining addresses is looked
 * up there and handed to Session.DisconnectForm. The nested struct only wraps the Address of one
 * registration.
 */
namespace RoutingEngine.ClientServices
{
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Utils;

    /// <summary>
    /// Implements batch processing for a <see cref="WindowListServerLayout.EditorDesignerServerLayout"/> array.
    /// </summary>
    internal sealed class WindowListServerLayout : LineServiceServerLayout<WindowListServerLayout.EditorDesignerServerLayout>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowListServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The <see cref="AddinTokenServerLayout"/> that the processed events are applied to.
        /// </param>
        public WindowListServerLayout(AddinTokenServerLayout session)
            : base(session)
        {
        }

        /// <inheritdoc />
        protected override void JoinContext(WindowListServerLayout.EditorDesignerServerLayout[] events)
        {
            // Paired with the Stop record in the finally block, so each batch is bracketed in the
            // trace whichever return is taken.
            this.syncObjectList.TraceEvent(
                TraceEventType.Start, 
                0, 
                "DomainRegistrationsProcessor.Process(count: {0})", 
                events.Length);
            try
            {
                ActivityServiceServerLayout activeResults = this.Session.AttachImage;
                if (activeResults == null)
                {
                    // Without a current result set the registrations cannot be resolved to
                    // domains, so nothing is refreshed.
                    return;
                }

                // Each address is resolved through the result set as it stands before RemoveDevice
                // is called below. The array follows QualifiedTo order rather than event order.
                Domain[] domains =
                    events.Select(registration => registration.Address)
                          .OrderBy(
                              address => address.QualifiedTo)
                          .Select(activeResults.ConnectMenuItem)
                          .ToArray();
                // Distinct ensures each address appears once, so the final lookup does not fetch
                // the same results twice for one address.
                Address[] addresses = ToolboxOptionsServerLayout.LoadPage(domains).Select(domain => domain.Address).Distinct().ToArray();
                // An address survives only if no address in the list Nests it; the inner Any scans
                // the whole list, including the address itself. For example, with A and B where
                // only A.Nests(B) is true, just A is kept.
                Address[] outermost = addresses.Where(address => !addresses.Any(other => other.Nests(address))).ToArray();

                // The lookup below must use this returned set, not the earlier one; null ends the
                // batch with no refresh sent.
                ActivityServiceServerLayout updatedResults = this.Session.RemoveDevice();
                if (updatedResults == null)
                {
                    return;
                }

                // Results under nested addresses are taken only through their outermost address,
                // so each is gathered via that one address.
                RoutingQueryResult[] refreshed =
                    outermost 
                        .SelectMany(updatedResults.AttachCommand)
                        .ToArray();

                this.syncObjectList.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "DomainRegistrationsProcessor.Process(count: {0}) refreshed {1}", 
                    events.Length, 
                    refreshed.Length);
                if (refreshed.Length > 0)
                {
                    // UnregisterGroup comes from the updated set so it matches the results just
                    // gathered.
                    this.Session.DisconnectForm(refreshed, updatedResults.UnregisterGroup);
                }
            }
            finally
            {
                this.syncObjectList.TraceEvent(
                    TraceEventType.Stop, 
                    0, 
                    "DomainRegistrationsProcessor.Process(count: {0})", 
                    events.Length);
            }
        }

        /// <summary>
        /// Describes the registration of a <see cref="Domain"/>, identified by its <see cref="Address"/>.
        /// </summary>
        public struct EditorDesignerServerLayout
        {
            private Address address;

            /// <summary>
            /// Gets or sets the <see cref="Address"/> of the <see cref="Domain"/> that the current 
            /// <see cref="EditorDesignerServerLayout"/> represents.
            /// </summary>
            public Address Address
            {
                get
                {
                    return this.address;
                }

                set
                {
                    this.address = value;
                }
            }
        }
    }
}
