/*
 * Builds default MIDI port layouts and counts the enabled MIDI connections in a MidiSettings. A
 * layout of N ports reserves the last port number, N - 1, for the CManual port, and a port count
 * of 0 falls back to DefaultMaxNumberOfPorts, 10. GetCManualPortNumber and GetDefaultPortMaps both
 * derive that last port from GetMaxNumberOfPorts, so the CManual port number stays in step across
 * both. The other members hand out fixed bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.NetworkTypes.Settings.Midi {
    public static class PRIRORAMidiSettingsHelper {
        public const int DefaultMaxNumberOfPorts = 10;
        public const int LogicMaxNumberOfPorts = 20;
        public const int UpperBoundOfCManual = 108;

        private static readonly ushort AstonTailParameterMin = 0;
        private static readonly ushort AstonTailParameterMax = 1023;

        /// <summary>
        /// A lazy iterator, so nothing is built until it is enumerated. It yields the CManual map
        /// first on the last port, then pairs of Core and Scope ports. With 10 ports, i runs 1 to
        /// 4: Core uses ports 1-4 named 0-3, Scope uses ports 5-8 named 0-3, and CManual is on 9.
        /// Port 0 is never produced. With 9 ports, i runs 1 to 3, so Core is 1-3, Scope is 4-6 and
        /// CManual is 8.
        /// </summary>
        public static IEnumerable<MidiPortMap> GetDefaultMidiPortMaps( int maxNumberOfPorts ) {

            var CManualPortNumber = GetDefaultLastPortNumber( maxNumberOfPorts );
            yield return new MidiPortMap( new MidiPort( CManualPortNumber,
                                                        "GUI",
                                                        "CManual" ),
                                          0,
                                          0,
                                          true );

            for( int i = 1; i <= ( maxNumberOfPorts - 2 ) / 2; i++ ) {
                yield return new MidiPortMap( new MidiPort( i,
                                                            "Core",
                                                            string.Format( "{0}", i - 1 ) ) );
                yield return new MidiPortMap( new MidiPort( ( maxNumberOfPorts - 2 ) / 2 + i,
                                                            "Scope",
                                                            string.Format( "{0}", i - 1 ) ) );
            }
        }

        public static uint GetNumberOfEnabledOutputMidiConnections( MidiSettings midiSettings ) {
            // C-Manual always exist - So, no reason to count it. 
            if( midiSettings == null ) return 0;
            // The CManual port number comes from the count of output default ports, so 10 ports
            // exclude port 9. An empty list counts 0 ports, falls back to 10, and returns 0. The
            // number is recomputed for each port the filter checks.
            return (uint)midiSettings.OutputSettings.DefaultPorts.Where( port => ( port.EnableCore || port.EnableScope ) && port.MidiPort.Port != GetCManualPortNumber( GetMaxNumberOfPorts( midiSettings.OutputSettings.DefaultPorts.Count( ) ) ) ).Count( );
        }

        public static uint GetNumberOfEnabledInputMidiConnections( MidiSettings midiSettings ) {
            if( midiSettings == null ) return 0;
            // Input ports count only EnableCore; no port is excluded here.
            return (uint)midiSettings.InputSettings.DefaultPorts.Where( port => port.EnableCore ).Count( );
        }

        public static int GetMaxNumberOfPorts( int NumberOfPortMap ) {
            // Zero falls back to 10; any other value, including a negative one, passes through
            // unchanged.
            return NumberOfPortMap == 0 ? DefaultMaxNumberOfPorts : NumberOfPortMap;
        }

        public static int GetCManualPortNumber( int maxNumberOfPorts ) {
            return GetDefaultLastPortNumber( maxNumberOfPorts );
        }

        public static int GetUpperBoundOfCManual( ) {
            return UpperBoundOfCManual;
        }

        static int GetDefaultLastPortNumber( int numberOfPortMap ) {
            // For 0 ports this gives 9; for 20 ports, the LogicMaxNumberOfPorts value, it gives
            // 19.
            return GetMaxNumberOfPorts( numberOfPortMap ) - 1;
        }

        public static ushort GetAstonTailParameterMinValue( ) {
            return AstonTailParameterMin;
        }

        public static ushort GetAstonTailParameterMaxValue( ) {
            return AstonTailParameterMax;
        }
    }
}
