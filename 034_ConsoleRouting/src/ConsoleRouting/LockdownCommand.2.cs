/*
 * Provides the console LOCKDOWN command, which reports routing lockdown for domains or changes it
 * for one domain. Execute resolves an optional domain argument and passes work to a LockdownEditor
 * for changes or to a LockdownReporter for reports, and both are built in the constructor around
 * the same NetManager. Without a domain the report covers every locked-down domain; with a domain,
 * the first of the add, remove or toggle switches that is present decides the action, and with
 * none the domain's own report is printed.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal sealed class LockdownCommand
    {
        #region Constants

        private const string DomainArgument = "domain";
        private const string AddSwitch = "add";
        private const string RemoveSwitch = "remove";
        private const string ToggleSwitch = "toggle";

        #endregion Constants

        #region Attributes

        private readonly NetManager netManager;
        private readonly LockdownEditor lockdownEditor;
        private readonly LockdownReporter lockdownReporter;

        #endregion Attributes

        #region Constructors

        public LockdownCommand(NetManager netManager)
        {
            this.netManager = netManager;
            lockdownEditor = new LockdownEditor(netManager);
            lockdownReporter = new LockdownReporter(netManager);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// A new Cmd is built on each read, so callers should read this once and register the
        /// result.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                return new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", Execute, new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."),
                               new SwitchArgument('a', AddSwitch, "Adds the specified domain to lockdown."), new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."),
                               new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain."));
            }
        }

        #endregion Properties

        #region Methods

        private void Execute(UserArgumentValues arguments)
        {
            string domainString;
            // With no domain argument the switches are ignored and the full report is printed.
            if (!arguments.GetValueForArgument(DomainArgument, out domainString))
            {
                lockdownReporter.PrintAll();
                return;
            }

            var address = netManager.Domains.Resolve(domainString);
            // FullyMasked is treated as a failed resolution, so the editor and reporter never
            // receive it; LockdownEditor asserts this.
            if (address == Address.FullyMasked)
            {
                Console.WriteLine("Failed to resolve \"" + domainString + "\" to a valid domain.");
                return;
            }

            // The switches are checked in the order add, remove, toggle, and only the first one
            // present runs; for example, "LOCKDOWN d -a -r" only adds d.
            if (arguments.ArgumentIsPresent(AddSwitch))
            {
                lockdownEditor.Add(address);
                return;
            }

            if (arguments.ArgumentIsPresent(RemoveSwitch))
            {
                lockdownEditor.Remove(address);
                return;
            }

            if (arguments.ArgumentIsPresent(ToggleSwitch))
            {
                lockdownEditor.Toggle(address);
                return;
            }

            // Reached when a domain was given but no switch was, so the command only reports on
            // that domain.
            lockdownReporter.PrintDomain(address);
        }

        #endregion Methods
    }
}
