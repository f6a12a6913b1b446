/*
 * Implements the console LOCKDOWN command: Command declares an optional domain argument and three
 * switches and binds them to Execute. Execute resolves the named domain to an address, then hands
 * it to a LockdownManipulator to change its lockdown or to a LockdownDisplay to report it. Both
 * helpers are built in the constructor around the NetManager used for resolution.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// Provides the means to query and alter the lockdown status of addresses.
    /// </summary>
    internal sealed class LockdownCommand
    {
        #region Private Fields
        
        /// <summary>
        /// These names are used both when declaring the arguments in Command and when reading them
        /// back in Execute, so one change keeps both consistent.
        /// </summary>
        private const string DomainArgument = "domain";
        private const string AddSwitch = "add";
        private const string RemoveSwitch = "remove";
        private const string ToggleSwitch = "toggle";
        private readonly NetManager netManager;
        private readonly LockdownManipulator manipulator;
        private readonly LockdownDisplay display;
        
        #endregion Private Fields

        #region Constructors 
        
        public LockdownCommand(NetManager netManager)
        {
            this.netManager = netManager;
            this.manipulator = new LockdownManipulator(netManager);
            this.display = new LockdownDisplay(netManager);
        }
        
        #endregion Constructors 

        #region Public Properties
        
        /// <summary>
        /// The command.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                // Builds a new Cmd on every read. The switches take the short forms 'a', 'r' and
                // 't'. The domain argument is optional, so the command can list everything when it
                // is left out.
                return (CmdBase) new Cmd("LOCKDOWN", "Puts domains under routing lockdown (NB: other causes of lockdown may apply).", new CmdArgsDelegate(this.Execute), new Argument[4] {(Argument) new OptionalArgument(DomainArgument, "Identifies the domain to be queried or manipulated."), (Argument) new SwitchArgument('a', AddSwitch, "Adds the specified domain to lockdown."), (Argument) new SwitchArgument('r', RemoveSwitch, "Removes the specified domain from lockdown."), (Argument) new SwitchArgument('t', ToggleSwitch, "Toggles the lockdown status of the specified domain.")});
            }
        }
        
        #endregion Public Properties

        #region Private Methods
        
        private void Execute(UserArgumentValues values)
        {
            string e;
            if (!values.GetValueForArgument(LockdownCommand.DomainArgument, out e))
            {
                this.display.DisplayAll();
            }
            else
            {
                Address k = this.netManager.Domains.Resolve(e);
                // Resolution failure shows up as the FullyMasked sentinel, not null. Stopping here
                // keeps that sentinel away from the manipulator, whose methods assert against it.
                if (k == Address.FullyMasked)
                {
                    Console.WriteLine("Failed to resolve \"" + e + "\" to a valid domain.");
                }
                else
                {
                    // Switches are tested in a fixed order, so only the first one present takes
                    // effect: with both add and toggle given, only Add runs. With no switch, the
                    // domain's current lockdown tokens are shown.
                    if (values.ArgumentIsPresent(LockdownCommand.AddSwitch))
                        this.manipulator.Add(k);
                    else if (values.ArgumentIsPresent(LockdownCommand.RemoveSwitch))
                        this.manipulator.Remove(k);
                    else if (values.ArgumentIsPresent(LockdownCommand.ToggleSwitch))
                        this.manipulator.Toggle(k);
                    else
                        this.display.DisplayAddress(k);
                }
            }
        }
        
        #endregion Private Methods
    }
}
