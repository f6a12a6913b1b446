/*
 * Base class for domain console commands. Each subclass supplies its Cmd, which a command level
 * registers, and can print a domain's identity and role through the shared console helper.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Domains;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics.Domains
{
    using SolteRen.Domains;

    public abstract class Command
    {
        public abstract Cmd Cmd { get; }

        protected Command()
        {
        }
        /// <summary>
        /// Prints one labelled line per domain property. The name comes from GetCheckedName rather
        /// than a raw name property.
        /// </summary>
        protected void OutputDanteDomainInfoToConsole(DanteDomainInfo danteDomainInfo)
        {
            Console.WriteLine("UUID: {0}", danteDomainInfo.Uuid);
            Console.WriteLine("AccessControlPolicySummary: {0}", danteDomainInfo.AccessControlPolicySummary);
            Console.WriteLine("Name: {0}", danteDomainInfo.GetCheckedName());
            Console.WriteLine("ClockSubdomainName: {0}", danteDomainInfo.ClockSubdomainName);
            Console.WriteLine("Role: {0}", danteDomainInfo.Role);
        }
    }
}
