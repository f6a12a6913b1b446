/*
 * A routable slot range of trigger sources and destinations for one sub-host and slot index.
 * SignalType reports whether MIDI, GPI or both kinds of endpoint are present by type-testing each
 * source and each destination.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.ConsoleIO
{
    public sealed class TriggerSlotIORange : RoutableSlotIORange<ITriggerSelriFen, ITriggerSignalDest>
    {
        /// <summary>
        /// The base class stores the sub-host and slot index.
        /// </summary>
        public TriggerSlotIORange(SubHostID subHostId, int slotIndex) : base(subHostId, slotIndex) { }

        public Signals SignalType
        {
            get
            {
                // Flags combine: a slot holding both MIDI and GPI endpoints reports Midi |
                // Gpio; with no known endpoint it stays None.
                Signals forAny = Signals.None;

                // A null Sources or Dests is skipped and adds no flag.
                IEnumerable<ITriggerSelriFen> sourceRange = this.Sources;
                if (sourceRange != null)
                {
                    // Copying to an array enumerates the range once for both type tests.
                    ITriggerSelriFen[] sources = sourceRange.ToArray();
                    if (sources.Any(s => s is IMidiSource))
                    {
                        forAny |= Signals.Midi;
                    }
                    if (sources.Any(s => s is PRIRORA.GpiIO.IGpiSource))
                    {
                        forAny |= Signals.Gpio;
                    }
                }

                IEnumerable<ITriggerSignalDest> destRange = this.Dests;
                if (destRange != null)
                {
                    ITriggerSignalDest[] dests = destRange.ToArray();
                    if (dests.Any(d => d is IMidiDest))
                    {
                        forAny |= Signals.Midi;
                    }
                    if (dests.Any(d => d is PRIRORA.GpiIO.IGpiDest))
                    {
                        forAny |= Signals.Gpio;
                    }
                }

                // Sources and destinations feed the same flags, so a MIDI source alone is enough
                // to report Midi.
                return forAny;
            }
        }
    }
}
