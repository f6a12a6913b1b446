/*
 * Registers a console command that takes one mandatory Address argument and adds the parsed
 * address to the shared static collection RoutingQueryResult.AddressesToTrace. The constructor
 * wires AddTraceFilterAddress into a Cmd as its callback. The callback reports every outcome on
 * the console: a missing argument, unparsable text, a newly added address, or an address that is
 * already present.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Diagnostics
{
    /// <summary>
    /// Add an address to collection RoutingQueryResult.AddressesToTrace.
    /// </summary>
    public class AddRoutingQueryResultTraceFilterAddressCommand : CmdBase
    {
        #region Private Data Members

        /// <summary>
        /// Built once in the constructor from the name and help passed to the base class; the Cmd
        /// property only returns it.
        /// </summary>
        private readonly Cmd _cmd;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">The command name.</param>
        /// <param name="help">The command's help string.</param>
        public AddRoutingQueryResultTraceFilterAddressCommand(string name, string help)
            : base(name, help)
        {
            _cmd = new Cmd(Name, Help, new CmdArgsDelegate(AddTraceFilterAddress),
                new MandatoryArgument("Address", "Add the address to filter by in string format, for example: 203.0.113.[d]1.1")
                );
        }

        #endregion

        #region Accessors and Mutators

        /// <summary>
        /// Commands for the adding an address to the collection RoutingQueryResult.AddressesToTrace.
        /// </summary>
        public Cmd Cmd
        {
            get { return _cmd; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds an address to the collection for RoutingQueryResult obejcts.
        /// </summary>
        /// <param name="arguments">UserArgumentValues.</param>
        private static void AddTraceFilterAddress(UserArgumentValues arguments)
        {
            string strAddress;
            // A false result means the mandatory Address value was not supplied, so nothing is
            // parsed or added.
            if (!arguments.GetValueForArgument("Address", out strAddress))
            {
                Console.WriteLine("Argument 'Address' not present.");
                return;
            }

            Address addr;
            if (Address.TryParse(strAddress, out addr))
            {
                var added = false;
                // The Contains check and the Add run inside one lock on
                // RoutingQueryResult.FilterDataLock. Code taking the same lock therefore cannot
                // add the same address between the check and the add. The console message is
                // written only after the lock is released.
                lock (RoutingQueryResult.FilterDataLock)
                {
                    if (!RoutingQueryResult.AddressesToTrace.Contains(addr))
                    {
                        RoutingQueryResult.AddressesToTrace.Add(addr);
                        added = true;
                    }
                }

                if (added)
                    Console.WriteLine("Successfully added {0} to collection RoutingQueryResult.AddressesToTrace.",
                                      addr);
                else
                    Console.WriteLine("RoutingQueryResult.AddressesToTrace collection already contains {0}.", addr);
            }
            else
                Console.WriteLine("Incorrect format for entered Address '{0}' .", strAddress);
        }

        #endregion
    }
}
