/*
 * Registers a "LiStPorts" command that prints a table of all blacklight port controllers. A static
 * Tabulator defines four columns, each read from a controller's BlacklightPortDriver. Two of those
 * columns cast the driver to HardwareObject or Card, so a driver of another type makes the cast
 * throw. ListPorts has no try/catch, so such an exception propagates out of the command.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using static PRIRORA.Blacklight.GenericControl.BlacklightPortModeHelper;

namespace Blacklight.GenericControl {
    class BlacklightPortsInformationCommands {
        private static readonly Tabulator<BlacklightPortController> tabulator = 
            new Tabulator<BlacklightPortController>(
                new ColumnDefinition<BlacklightPortController>("Name", blp => blp.BlacklightPortDriver.SystemName),
                new ColumnDefinition<BlacklightPortController>("Is Fitted", blp => ((HardwareObject)blp.BlacklightPortDriver).IsFitted),
                new ColumnDefinition<BlacklightPortController>("Lock Status", blp => blp.BlacklightPortDriver.LockStatus),
                new ColumnDefinition<BlacklightPortController>("Is Active", blp => ((Card)blp.BlacklightPortDriver).IsActive));

        private readonly BlacklightPortController[] cards;
        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public BlacklightPortsInformationCommands(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // Copies the sequence once, so controllers added to the source collection later are
            // not listed.
            this.cards = cards.ToArray();
            parentCmdLevel.AddCmd(new Cmd("LiStPorts", "List information about all blacklight ports.",
                ListPorts));
        }

        private void ListPorts(UserArgumentValues userArgumentValues) {
            Console.WriteLine(tabulator.Tabulate(cards, false));
        }
    }
}
