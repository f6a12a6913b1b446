/*
 * Builds the LOCKDOWN console command and dispatches its arguments. With no domain it lists every
 * lockdown; otherwise it resolves the domain to an address and then adds, removes, toggles or
 * shows that address's lockdown. Actions go to an ActionProvider and display goes to a DeviceTree,
 * both built over the same NetManager.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace ConsoleRouting
{
    /// <summary>
    /// Provides the console command for querying and manipulating routing lockdown.
    /// </summary>
    sealed class ConditionSettings
    {
        const string lockCache = "domain";
        const string lastLog = "add";
        const string userDataMap = "remove";
        const string parentPath = "toggle";
        readonly NetManager currentTimer;
        readonly ActionProvider pathAvailable;
        readonly DeviceTree userDataHeader;

        public ConditionSettings(NetManager netManager)
        {
            currentTimer = netManager;
            pathAvailable = new ActionProvider(netManager);
            userDataHeader = new DeviceTree(netManager);
        }
        /// <summary>
        /// Builds a new command object on each read and binds BuildMethod as its handler.
        /// </summary>
        public CmdBase ResolveOutline
        {
            get
            {
                return new Cmd("LOCKDOWN",
                    "Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
                    BuildMethod,
                    new OptionalArgument(lockCache, "Identifies the domain to be queried or manipulated."),
                    new SwitchArgument('a', lastLog, "Adds the specified domain to lockdown."),
                    new SwitchArgument('r', userDataMap, "Removes the specified domain from lockdown."),
                    new SwitchArgument('t', parentPath, "Toggles the lockdown status of the specified domain."));
            }
        }
        void BuildMethod(UserArgumentValues args)
        {
            string domain;
            // Without a domain argument the switches are ignored and the full table is printed.
            if (!args.GetValueForArgument(lockCache, out domain))
            {
                userDataHeader.AttachWindow();
                return;
            }
            var address = currentTimer.Domains.Resolve(domain);
            // FullyMasked is the unresolved result; returning here keeps it away from the
            // ActionProvider, whose methods assert against it.
            if (address == Address.FullyMasked)
            {
                Console.WriteLine("Failed to resolve \"" + domain + "\" to a valid domain.");
                return;
            }
            // Switches are tested in the order add, remove, toggle, and only the first one present
            // runs, so for example passing both -a and -r adds.
            if (args.ArgumentIsPresent(lastLog))
            {
                pathAvailable.ShowNetwork(address);
                return;
            }
            if (args.ArgumentIsPresent(userDataMap))
            {
                pathAvailable.AttachWindow(address);
                return;
            }
            if (args.ArgumentIsPresent(parentPath))
            {
                pathAvailable.CopyBuilder(address);
                return;
            }
            // With a domain but no switch, the address's current tokens are shown.
            userDataHeader.CopyBuilder(address);
        }
    }
}
