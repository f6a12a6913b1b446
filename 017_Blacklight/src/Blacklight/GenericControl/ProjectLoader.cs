using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using static PRIRORA.Blacklight.GenericControl.BlacklightPortModeHelper;

namespace Blacklight.GenericControl {
    /// <summary>
    /// Registers the "LiStPorts" console command, which prints one table row per card.
    /// </summary>
    class ProjectLoader {
        /// <summary>
        /// Shared column layout for every instance. Each getter casts the port object to
        /// HardwareObject or Card, so a port of another type throws when the table is built.
        /// </summary>
        private static readonly Tabulator<ContextSet> projectSelector = 
            new Tabulator<ContextSet>(
                new ColumnDefinition<ContextSet>("Name", blp => blp.DisconnectServerAndAddCommand.SystemName),
                new ColumnDefinition<ContextSet>("Is Fitted", blp => ((HardwareObject)blp.DisconnectServerAndAddCommand).IsFitted),
                new ColumnDefinition<ContextSet>("Lock Status", blp => blp.DisconnectServerAndAddCommand.LockStatus),
                new ColumnDefinition<ContextSet>("Is Active", blp => ((Card)blp.DisconnectServerAndAddCommand).IsActive));

        private readonly ContextSet[] cards;
        ///<param name="parentCmdLevel"> command-level for configuration clients.</param>
        ///<param name="cards">collection of Cards to support command interface methods for.</param>
        public ProjectLoader(CmdLevel parentCmdLevel, IEnumerable<ContextSet> cards) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            // Takes a snapshot of the cards here, so cards added to the source collection later
            // are not listed.
            this.cards = cards.ToArray();
            parentCmdLevel.AddCmd(new Cmd("LiStPorts", "List information about all blacklight ports.",
                CheckComponent));
        }

        /// <summary>
        /// Prints every card in the snapshot, including those that are not DeviceService.
        /// </summary>
        private void CheckComponent(UserArgumentValues userArgumentValues) {
            Console.WriteLine(projectSelector.Tabulate(cards, false));
        }
    }
}
