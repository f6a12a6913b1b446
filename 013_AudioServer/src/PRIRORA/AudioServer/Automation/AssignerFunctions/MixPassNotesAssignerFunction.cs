/*
 * Relays mix pass user notes in both directions. Input comes as one uid and string and is passed
 * to the setNotesAction delegate. Output is a map from uid to notes sent by SendNotes. The default
 * value is an empty MixPassIdsAndStringsValueEventArgs that all instances share.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Automation.AssignerFunctions
{
    public class MixPassNotesAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("MixPassNotesAssignerFunction");

        private readonly Action<int, string> setNotesAction;
        /// <summary>
        /// Static, so every instance starts from the same default object.
        /// </summary>
        private static readonly MixPassIdsAndStringsValueEventArgs DefaultValue = new MixPassIdsAndStringsValueEventArgs();

        public MixPassNotesAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                            string[] legends, Action<int, string> setNotesAction)
            : base(
                name, regularity, regular, index, DisplayAs.DisplayAsMixPassUserNotes, DefaultValue,
                InputValidity.InputValid, OutputValidity.OutputValid)
        {
            AddLegends(legends);
            this.setNotesAction = setNotesAction;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Input is a single-entry type, while SendNotes sends the multi-entry type, so a
            // display edits one pass at a time but receives all notes at once.
            if (e as MixPassIdAndStringValueEventArgs is MixPassIdAndStringValueEventArgs value)
            {
                setNotesAction(value.MixPassUid, value.MixPassString);
                return;
            }
            Trace.TraceEvent(TraceEventType.Error, 0, "Input() received value of unsupported type {0}.", e.GetType());
        }

        /// <summary>
        /// Sends the given dictionary as it is, wrapped in the multi-entry value; the entries for
        /// uids it does not contain are whatever the display does with that value.
        /// </summary>
        internal void SendNotes(System.Collections.Generic.Dictionary<int, string> notes)
        {
            SendToDisplays(new MixPassIdsAndStringsValueEventArgs(notes));
        }
    }
}
