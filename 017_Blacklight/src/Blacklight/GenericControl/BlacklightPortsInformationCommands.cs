/*
 * Registers a 'LiStPorts' console command that prints one table row per Blacklight port
 * controller. The columns show the driver's system name, fitted state, lock status and active
 * state. A single static Tabulator holds the four column lambdas and formats the stored
 * controllers on each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Class to list information about all Blacklight ports.
    /// </summary>
    internal class BlacklightPortsInformationCommands
    {
        public BlacklightPortsInformationCommands(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortDriverController> controllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // ToArray fixes the set of controllers at construction, so later additions to the
            // source sequence are not listed.
            m_controllers = controllers.ToArray();

            parentCmdLevel.AddCmd(new Cmd("LiStPorts", "List information about all blacklight ports.", ListPorts));
        }

        private void ListPorts(UserArgumentValues args)
        {
            // The driver properties are read again on every run, so the table shows current
            // values.
            Console.WriteLine(s_tabulator.Tabulate(m_controllers));
        }

        private readonly BlacklightPortDriverController[] m_controllers;

        private static readonly Tabulator<BlacklightPortDriverController> s_tabulator = new Tabulator<BlacklightPortDriverController>(
            new ColumnDefinition<BlacklightPortDriverController>("Name", instance =>
            {
                // Each column goes through the BlacklightPortDriver property, which asserts that
                // the driver is non-null.
                return instance.BlacklightPortDriver.SystemName;
            }),
            new ColumnDefinition<BlacklightPortDriverController>("Is Fitted", instance =>
            {
                return instance.BlacklightPortDriver.IsFitted;
            }),
            new ColumnDefinition<BlacklightPortDriverController>("Lock Status", instance =>
            {
                return instance.BlacklightPortDriver.LockStatus;
            }),
            new ColumnDefinition<BlacklightPortDriverController>("Is Active", instance =>
            {
                return instance.BlacklightPortDriver.IsActive;
            })
);
    }
}
