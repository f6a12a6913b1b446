/*
 * Extension that maps each regularity from the source's ReduceSelection through its PublishClient
 * to a SubHost, then collects each SubHost's Address into an array in the same order.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    internal static class MenuSettingsAspectToken
    {
        private static Func<SubHost, Address> addressSelector;

        public static Address[] AttachFile(this TemplateContextAspectToken source)
        {
            try
            {
                IEnumerable<SubHost> subHosts = source.ReduceSelection.Select(source.PublishClient);

                if (addressSelector == null)
                {
                    addressSelector = new Func<SubHost, Address>(GetAddress);
                }

                // ToArray forces the lazy query to run inside the try, so its failures reach the
                // catch.
                return subHosts.Select(addressSelector).ToArray();
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException, such as one from a null SubHost, is logged and
                // rethrown with its stack trace kept.
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }

        private static Address GetAddress(SubHost subHost)
        {
            return subHost.Address;
        }
    }
}
