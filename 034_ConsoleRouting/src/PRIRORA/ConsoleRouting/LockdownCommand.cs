/*
 * Defines the LOCKDOWN console command and dispatches its arguments. Command builds a Cmd with an
 * optional domain argument and add, remove and toggle switches, and wires it to Execute. With no
 * domain, Execute shows every lockdown. Otherwise it resolves the name and then either reports the
 * failure, changes the diagnostic lockdown through DiagnosticLockdown, or shows that domain's
 * report through LockdownReport.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace PRIRORA.ConsoleRouting
{
    internal sealed class LockdownCommand
    {
        private const string DomainArgument = "domain";
        private const string AddSwitch      = "add";
        private const string RemoveSwitch   = "remove";
        private const string ToggleSwitch   = "toggle";

        private readonly NetManager         _ev;
        private readonly DiagnosticLockdown _diagnosticLockdown;
        private readonly LockdownReport     _report;

        public LockdownCommand(NetManager ev)
        {
            _ev                 = ev;
            _diagnosticLockdown = new DiagnosticLockdown(ev);
            _report             = new LockdownReport(ev);
        }

        /// <summary>
        /// Each read of this property builds a new Cmd bound to this instance's Execute.
        /// </summary>
        public CmdBase Command => new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", Execute, new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."),
                                          new SwitchArgument('a', AddSwitch, "Adds the specified domain to lockdown."), new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."),
                                          new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain."));

        private void Execute(UserArgumentValues cInterpValues)
        {
            // Without a domain, any switches are ignored and the full report is shown.
            if (!cInterpValues.GetValueForArgument(DomainArgument, out string domain))
            {
                _report.ShowAll();
            }
            else
            {
                var validDomain = _ev.Domains.Resolve(domain);

                // FullyMasked is treated as the failed-resolution value. Checking it first keeps
                // DiagnosticLockdown's FullyMasked assertions from firing on unknown names.
                if (validDomain == Address.FullyMasked)
                {
                    Console.WriteLine("Failed to resolve \"" + domain + "\" to a valid domain.");
                }
                else if (cInterpValues.ArgumentIsPresent(AddSwitch))
                {
                    // Only the first switch present, in the order add, remove, toggle, is acted
                    // on. For example, if both add and remove are given, the domain is added.
                    _diagnosticLockdown.Add(validDomain);
                }
                else if (cInterpValues.ArgumentIsPresent(RemoveSwitch))
                {
                    _diagnosticLockdown.Remove(validDomain);
                }
                else if (cInterpValues.ArgumentIsPresent(ToggleSwitch))
                {
                    _diagnosticLockdown.Toggle(validDomain);
                }
                else
                {
                    // With a valid domain and no switch, the command only queries and changes
                    // nothing.
                    _report.Show(validDomain);
                }
            }
        }
    }
}
