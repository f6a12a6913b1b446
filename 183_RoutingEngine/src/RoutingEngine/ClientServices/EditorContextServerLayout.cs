namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Provides extension methods for routing updates to services consuming inventory route updates.
    /// </summary>
    public static class EditorContextServerLayout
    {
        private static bool IsCollapsible(this Domain domain)
        {
            string name = domain.Name;
            // Internal domains and those named exactly "Input" or "Output" can be collapsed; the
            // name test is case-sensitive.
            return domain.Address.QualifiedTo == DomainField.Internal || name.Equals("Input")
                   || name.Equals("Output");
        }

        /// <summary>
        /// Creates a <see cref="RoutingQueryResult"/> for a <see cref="PageHelperServerLayout"/> that can be sent to
        /// service consumers.
        /// </summary>
        /// <param name="page">
        /// The routing to be fetched
        /// </param>
        /// <param name="nested">
        /// The nested results.
        /// </param>
        /// <returns>
        /// The <see cref="RoutingQueryResult"/>.
        /// </returns>
        public static RoutingQueryResult LoadPage(this PageHelperServerLayout page, List<RoutingQueryResult> nested)
        {
            var result = new RoutingQueryResult();
            // A page has no device address of its own, so its partition stands in as both address
            // and display name.
            result.AddressString = page.SearchPartition;
            result.DisplayName = page.SearchPartition;
            // Page nodes are always online and visible, carry no direction, and are laid out as a
            // list.
            result.IoStyle = IoStyle.None;
            result.IsOnline = true;
            result.IsCollapsible = true;
            result.IsHidden = false;
            result.Arrangement = PRIRORA.NetworkTypes.IODevice.Arrangement.List;
            result.Nested = nested;
            return result;
        }

        /// <summary>
        /// Creates a <see cref="RoutingQueryResult"/> for a <see cref="Domain"/> that can be sent to service consumers.
        /// </summary>
        /// <param name="domain">
        /// The routing to be fetched.
        /// </param>
        /// <param name="nested">
        /// The nested results.
        /// </param>
        /// <returns>
        /// The <see cref="RoutingQueryResult"/>.
        /// </returns>
        public static RoutingQueryResult LoadPage(this Domain domain, List<RoutingQueryResult> nested)
        {
            // Only Io domains have a format name; every other domain sends null.
            string formatName = domain is Io ? ((Io)domain).GetFormatName() : null;
            var result = new RoutingQueryResult();
            result.AddressString = domain.Address.ToString();
            result.FormatName = formatName;
            result.IoStyle = domain.Address.IOStyle;
            result.DisplayName = domain.Name;
            // Any network status other than Ok is reported to the client as offline.
            result.IsOnline = domain.NetStatus == NetworkStatus.Ok;
            result.IsCollapsible = IsCollapsible(domain);
            // Disconnected domains stay in the result but are marked hidden, not dropped.
            result.IsHidden = !domain.IsConnected;
            result.Arrangement = domain.Arrangement;
            result.Nested = nested;
            return result;
        }
    }
}
