/*
 * Builds the MCU-protocol control interface for a DAW. The constructor picks a per-DAW note-on
 * MIDI code lookup, made from a shared base dictionary plus DAW-specific additions, and passes it
 * to a protocol handler. It then creates a connection manager whose handshake processing can be
 * turned off. Both objects get a reference to this instance. Disposal releases the connection
 * manager, then the protocol handler, if each implements IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
	public class McuInterface : IDawControlInterface, IDisposable
	{
		private static readonly TraceSource traceSource = new SeverityTraceSource(nameof(McuInterface), SourceLevels.Warning);
		
		/// <summary>
		/// Every entry in the table below is built on this one shared base dictionary instance.
		/// </summary>
		private static readonly McuMidiCodeDictionary baseMidiCodes = new LogicProMcuSharedMidiCodeDictionary();

		/// <summary>
		/// Filled once per process. Any DawType missing from it is handled by the fallback in
		/// GetDawSpecificLookup.
		/// </summary>
		private static readonly Dictionary<DawType, McuNoteOnMidiCodeLookup> dawSpecificMidiCodeLookup =
			new Dictionary<DawType, McuNoteOnMidiCodeLookup>()
			{
				{
					DawType.McuLogicPro, 
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new LogicProMidiCodeDictionaryAdditions())
				},
				{
					DawType.McuCubase, 
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new CubaseMidiCodeDictionaryAdditions())
				},
				{
					DawType.McuAbletonLive, 
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new AbletonMidiCodeDictionaryAdditions())
				},
				{
					DawType.McuStudioOne, 
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new StudioOneMidiCodeDictionaryAdditions())
				},
				{
					DawType.McuLuna, 
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new LunaMidiCodeDictionaryAdditions())
				},
				{
					DawType.McuPyramix,
					new McuNoteOnMidiCodeLookup(baseMidiCodes, new PyramixMidiCodeDictionaryAdditions())
				}
			};
		
		public McuInterface(bool isMaster, DawType dawType, bool useMcuHandshaking = true)
		{
			// Precondition: only MCU-based DAW types belong here.
			PriroraAssert.Assert(dawType.IsMcuProtocolBased());

			McuNoteOnMidiCodeLookup dawSpecificLookup = GetDawSpecificLookup(dawType);

			DawProtocolHandler = new McuProtocolHandler(this, dawSpecificLookup, dawType, isMaster);

			DawControlProtocolConnectionManager = new global::DawControl.McuConnectionManager(this)
			{
				ShouldProcessHandshakeMessages = useMcuHandshaking
			};
		}

		private static McuNoteOnMidiCodeLookup GetDawSpecificLookup(DawType dawType)
		{
			// For a DawType missing from the table, this logs an error and builds a new lookup
			// from the base codes with null additions on each call, rather than throwing.
			if (dawSpecificMidiCodeLookup.TryGetValue(dawType, out var lookup))
			{
				return lookup;
			}

			traceSource.TraceEvent(TraceEventType.Error, 0, $"No MIDI message lookup scheme available for {dawType} yet!");

			return new McuNoteOnMidiCodeLookup(baseMidiCodes, null);
		}

		public DawProtocolHandler DawProtocolHandler { get; set; }
		public DawControlProtocolConnectionManager DawControlProtocolConnectionManager { get; set; }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, as from a finalizer, nothing is released.
            if (disposing)
            {
                (DawControlProtocolConnectionManager as IDisposable)?.Dispose();
                (DawProtocolHandler as IDisposable)?.Dispose();
            }
        }
        #endregion
    }
}
