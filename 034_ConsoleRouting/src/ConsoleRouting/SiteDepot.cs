/*
 * Adds a LOCKDOWN console command that resolves a domain name to an address and changes or reports
 * that address's routing lockdown. The command class parses the arguments and picks an action.
 * Add, remove and toggle go through the controller, which registers or deregisters one shared
 * diagnostic token in the LockdownRegistry singleton and prints the outcome. A missing domain
 * argument, or a domain given with no switch, is passed to StubConverter (CleanAspect or
 * SortVector). The bootstrap component hooks the command into the interpreter when it is composed.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.ConsoleRouting.Lockdown;

namespace ConsoleRouting
{
    /// <summary>
    /// Exported as a bootstrap component, so composition creates it and its constructor registers
    /// the commands as a side effect.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LockdownCommandRegistration : ServerBootstrapComponent
    {
        private LockdownCommandRegistration()
        {
            // The level is added to the interpreter before the LOCKDOWN command is added to it, so
            // LOCKDOWN appears under the ConsoleRouting level.
            var rootProject = new CmdLevel(nameof(ConsoleRouting), "Commands related to ConsoleRouting.");
            
            Singleton<Interp>.Instance.AddCmd(rootProject);

            rootProject.AddCmd(new LockdownCommand(NetManager.Instance).Command);
        }
    }

    internal sealed class DiagnosticLockdownController
    {
        private readonly NetManager m_netManager;

        internal DiagnosticLockdownController(NetManager netManager)
        {
            m_netManager = netManager;
        }

        /// <summary>
        /// Used only for console messages; it formats the domain that the NetManager domain table
        /// finds for the address.
        /// </summary>
        private string GetDisplayName(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            var decorated = m_netManager.Domains.Lookup(address);

            return decorated.ToString();
        }

        public void Add(Address address) 
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // The registry returns false when this token is already in the set for this exact
            // address, which selects the "already" message. It throws ArgumentException when the
            // address maps to no domain.
            Console.WriteLine(!Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance, address)
                    ? "{0} is already locked-down."
                    : "Locked-down {0}.",
                GetDisplayName(address));
        }

        public void Remove(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // The registry returns false when the exact address has no entry or the entry lacks
            // this token.
            Console.WriteLine(!Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address)
                    ? "{0} is not already locked-down."
                    : "Removed {0} from lock-down.",
                GetDisplayName(address));
        }

        public void Toggle(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            // The registry returns null rather than an empty set when nothing is active, hence the
            // null check. Tokens come from every entry whose key EqualsOrNests this address, so a
            // token registered on such an entry also counts as present here.
            var tokens = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);

            if (tokens != null && tokens.Contains(DiagnosticLockdownToken.Instance))
            {
                Remove(address);
            }
            else
            {
                Add(address);
            }
        }

        private sealed class DiagnosticLockdownToken : RoutingLockdownToken
        {
            /// <summary>
            /// Passing false means the registry never suspends this token during project load or
            /// clear.
            /// </summary>
            public DiagnosticLockdownToken() : base(false) {}

            /// <summary>
            /// Every add, remove and toggle uses this one instance. The token class does not
            /// override Equals, so set membership is by reference.
            /// </summary>
            public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();
            public override string DisplayName => "DiagnosticLockdown";
        }
    }

    internal sealed class LockdownCommand
    {
        /// <summary>
        /// These names are used both to declare the arguments and to read them back in Execute, so
        /// each pair must match.
        /// </summary>
        private const  string DomainName   = "domain";
        private const  string AddSwitch    = "add";
        private const  string RemoveSwitch = "remove";
        private const  string ToggleSwitch = "toggle";
        private readonly NetManager m_netManager;
        private readonly DiagnosticLockdownController m_controlPanel;
        private readonly StubConverter    m_controller;

        public LockdownCommand(NetManager netManager)
        {
            m_netManager    = netManager;
            m_controlPanel  = new DiagnosticLockdownController(netManager);
            m_controller    = new StubConverter(netManager);
        }

        /// <summary>
        /// Each read builds a new Cmd that is bound to this instance's Execute.
        /// </summary>
        public CmdBase Command 
            => new Cmd("LOCKDOWN",
                 "Puts domains under routing lockdown (NB: other causes of lockdown may apply).",
                 Execute,
                 new OptionalArgument(DomainName, "Identifies the domain to be queried or manipulated."),
                 new SwitchArgument('a', AddSwitch,    "Adds the specified domain to lockdown."),
                 new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."),
                 new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain."));

        private void Execute(UserArgumentValues args
            )
        {
            if (!args.GetValueForArgument(DomainName, out string stringValue))
            {
                m_controller.CleanAspect();

                return;
            }

            var address = m_netManager.Domains.Resolve(stringValue);
            
            // Resolve signals an unknown name with FullyMasked. Returning here keeps the
            // controller's asserts from firing.
            if (address == Address.FullyMasked)
            {
                Console.WriteLine("Failed to resolve \"" + stringValue + "\" to a valid domain.");
                
                return;
            }

            // If several switches are given, only the first in the order add, remove, toggle takes
            // effect. For example, "-a -r" adds.
            if (args.ArgumentIsPresent(AddSwitch))
            {
                m_controlPanel.Add(address);
            }
            else if (args.ArgumentIsPresent(RemoveSwitch))
            {
                m_controlPanel.Remove(address);
            }
            else if (args.ArgumentIsPresent(ToggleSwitch))
            {
                m_controlPanel.Toggle(address);
            }
            else
            {
                m_controller.SortVector(address);
            }
        }
    }
}
