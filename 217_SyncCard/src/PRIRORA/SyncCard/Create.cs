/*
 * Two sealed SyncCard subclasses each build the card's command builder, MIDI port and timecode
 * port in their constructors and then log a verbose trace naming the new ports' ids. The virtual
 * card passes an empty serial to the base and hands all three components one separately created
 * builder object. The physical card passes its serial and hands them itself. Both offer the same
 * four internal frame rates. The virtual card's timecode source is Internal only, with Internal as
 * default, while the physical card allows Digital or Reference and sets no default.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.SharedDelegates;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCard
{
    /// <summary>
    ///     Sync Card being simulated
    /// </summary>
    public sealed class VirtualSyncCard : SyncCard
    {
        /// <summary>
        ///     Creates a fake Sync Card with no physical Sync Card
        /// </summary>
        public VirtualSyncCard() : base(string.Empty)
        {
            var configData = new PRIRORA.SyncCard.TimecodePortConfigData
            {
                SupportedInternalFrameRates = new List<eFrameRate>
                {
                    eFrameRate.FPS_25,
                    eFrameRate.FPS_30,
                    eFrameRate.FPS_2997,
                    eFrameRate.FPS_2398
                },
                SupportedSourceNames = TimecodeSourceNames.Internal,
                DefaultSourceName = TimecodeSourceNames.Internal
            };
            // One instance of this builder is given to the command builder, the MIDI port and the
            // timecode port, in the place where the physical card passes `this`.
            var severityTraceSourceBuilder = new global::SyncCard.AddinSiteBuilderType();
            GenerateConditionAndClearCommand = new global::SyncCard.StreamEditorBuilderType(Trace, severityTraceSourceBuilder);
            MidiPort = new Midi.MidiPort(Trace, severityTraceSourceBuilder);
            // All three ports must be assigned before the trace below, because it reads
            // TimecodePort.TimecodePortUid and MidiPort.Uid.
            TimecodePort = new PRIRORA.SyncCard.TimecodePort(Trace, configData, severityTraceSourceBuilder);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Created dummy sync card (Timecode port {0}, MIDI port {1})", TimecodePort.TimecodePortUid, MidiPort.Uid);
        }
    }

    /// <summary>
    ///     Physical Sync Card
    /// </summary>
    public sealed class PhysicalSyncCard : SyncCard
    {
        /// <summary>
        ///     Creates a new instance of the Sync Card model using a physical Sync Card
        /// </summary>
        public PhysicalSyncCard(string serial) : base(serial)
        {
            // DefaultSourceName is left unset here, so it keeps whatever default
            // TimecodePortConfigData gives it.
            var configData = new PRIRORA.SyncCard.TimecodePortConfigData
            {
                SupportedInternalFrameRates = new List<eFrameRate>
                {
                    eFrameRate.FPS_25,
                    eFrameRate.FPS_30,
                    eFrameRate.FPS_2997,
                    eFrameRate.FPS_2398
                },
                SupportedSourceNames =
                    TimecodeSourceNames.Digital | TimecodeSourceNames.Reference
            };
            // The card itself is passed to each component, so they share the physical card as
            // their builder argument.
            GenerateConditionAndClearCommand = new global::SyncCard.StreamEditorBuilderType(Trace, this);
            MidiPort = new Midi.MidiPort(Trace, this);
            TimecodePort = new PRIRORA.SyncCard.TimecodePort(Trace, configData, this);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Created physical sync card {0} (Timecode port {1}, MIDI port {2})", OrderDirectoryAndClearCommand, TimecodePort.TimecodePortUid, MidiPort.Uid);
        }
    }
}
