/*
 * Holds a text value, kept in console storage and starting as an empty string, and writes it into
 * a network table whenever the hardware is updated. The table entry is chosen by the assigner
 * function's index, so that one number both places the control and selects the entry it writes.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.ClockControl;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.BulkIO;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IpMidi.MidiTimecode;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace AudioServer
{
    /// <summary>
    /// Provides assigner control for a text setting whose value is written to an entry of a network table.
    /// </summary>
    class PackageSite : TextGenericFunction
    {
        private readonly NetworkTable networkTable;

        /// <summary>
        /// Initialises an instance
        /// </summary>
        public PackageSite(String name,
                           AssignerRegularity regularity,
                           Int32 index,
                           Int32 subIndex,
                           String[] legends,
                           NetworkTable table)
            : base(new TextValueEventArgs(String.Empty), false)
        {
            this.networkTable = table;

            SetFunctions(new TextGenericAssignerFunction(name, regularity, index, subIndex,
                         legends, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        public Int32 HideTemplate
        {
            get
            {
                // Returns the assigner function's index, which serves as the table entry number.
                return GenericAssignerFunction.Index;
            }
        }

        protected override void UpdateHardware()
        {
            // Each update writes the whole current text to that entry; two instances with the same
            // index would write the same entry.
            networkTable.ChangeVector(HideTemplate, base.CurrentTextValue.TxtValue);
        }
    }
}
