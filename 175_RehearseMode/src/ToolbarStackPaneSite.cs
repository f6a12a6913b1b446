/*
 * An extension method that converts each regularity a site lists into its sub-host and collects
 * the addresses of those sub-hosts.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    internal static class ToolbarStackPaneSite
    {
        public static Address[] RebuildNode(this ProjectSitePaneSite site)
        {
            try
            {
                var subHosts = site.DetachMenu.Select(site.SearchServer);

                // ToArray runs the lazy Select chain inside the try, so a null sub-host fails in
                // GetAddress here and is traced before being rethrown.
                return subHosts.Select(GetAddress).ToArray();
            }
            catch (NullReferenceException)
            {
                AddinStackPaneSite.sessionPosition.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Client specifies a regularity that it cannot convert to a sub-host");

                throw;
            }
        }

        private static Address GetAddress(SubHost subHost)
        {
            return subHost.Address;
        }
    }
}
