/*
 * Extension methods that classify PluginHost values. One answers by looking the host up in a fixed
 * set, and the other picks out three hosts through a switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Enums.DawControl {
    #region PluginHostEx

    public static class PluginHostEx {
        /// <summary>
        /// Lookup set behind IsVst3AuPluginHost; any PluginHost value not listed here answers
        /// false.
        /// </summary>
        static readonly HashSet<PluginHost> s_vst3AuPluginHosts = new HashSet<PluginHost> {
            PluginHost.Cubase,
            PluginHost.AbletonLive,
            PluginHost.StudioOne,
            PluginHost.BitwigStudio,
            PluginHost.Reason,
            PluginHost.Reaper,
            PluginHost.FruityLoops,
            PluginHost.Cakewalk,
            PluginHost.DigitalPerformer,
            PluginHost.Ardour,
            PluginHost.Nuendo,
            PluginHost.Luna,
            PluginHost.TracktionWaveform,
            PluginHost.Pyramix,
            PluginHost.GarageBand,
            PluginHost.GenericDawHost,
            PluginHost.Samplitude,
            PluginHost.Mixbus
        };

        public static bool IsVst3AuPluginHost( this PluginHost host ) => s_vst3AuPluginHosts.Contains( host );

        /// <summary>
        /// Only Cubase, StudioOne and Reaper return true; every other value, including ones missing
        /// from the VST3/AU set, falls to the default false.
        /// </summary>
        public static bool IsVst3WithUnNumberedSpecialTracks( this PluginHost host ) {
            switch( host ) {
                case PluginHost.Cubase:
                case PluginHost.StudioOne:
                case PluginHost.Reaper:
                    return true;

                default:
                    return false;
            }
        }
    }

    #endregion PluginHostEx
}
