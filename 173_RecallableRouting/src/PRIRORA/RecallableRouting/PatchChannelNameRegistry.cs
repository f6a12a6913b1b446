/*
 * Keeps one display name per channel number, in a separate table for each of two regularities,
 * PerChan and PerDryChan. The single instance is created by Lazy on the first use of Instance. Any
 * other regularity has no table, so lookups give null and updates are ignored.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RecallableRouting
{
    public class PatchChannelNameRegistry
    {
        private readonly Dictionary<int, string> ciiInputNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> companionInputNames = new Dictionary<int, string>();

        private const AssignerRegularity CiiRegularity = AssignerRegularity.PerChan;
        private const AssignerRegularity CompanionRegularity = AssignerRegularity.PerDryChan;

        private static readonly Lazy<PatchChannelNameRegistry> instance = new Lazy<PatchChannelNameRegistry>();

        public static PatchChannelNameRegistry Instance => instance.Value;

        public bool IsValidPatchRegularity( AssignerRegularity regularity ) { return regularity.Equals( AssignerRegularity.PerChan ) || regularity.Equals( AssignerRegularity.PerDryChan ); }

        public string GetDisplayNameForChannel( int channel, AssignerRegularity regularity )
        {
            var registry = GetRegistry( regularity );

            if ( registry == null )
                return null;

            string scopeName;
            // A channel with no entry gives null rather than throwing.
            return registry.TryGetValue( channel, out scopeName ) ? scopeName : null;
        }

        /// <summary>
        /// Adds or replaces the name, and ignores any channel that AssignerRegularityHelper rejects
        /// for the regularity. Example: after adding channel 5 with PerChan and "Vox", reading 5
        /// with PerChan gives "Vox" and reading it with PerDryChan gives null.
        /// </summary>
        public void AddOrUpdateDisplayNameForChannel( int channel, AssignerRegularity regularity, string name )
        {
            var registry = GetRegistry( regularity );

            if ( registry == null )
                return;

            if ( !AssignerRegularityHelper.IsRegularValid( regularity, channel ) )
                return;

            registry[channel] = name;
        }

        private Dictionary<int, string> GetRegistry( AssignerRegularity regularity ) {
            if ( regularity.Equals( AssignerRegularity.PerChan ) )
            {
                return ciiInputNames;
            }
            else if ( regularity.Equals( AssignerRegularity.PerDryChan ) )
            {
                return companionInputNames;
            }
            else
            {
                return null;
            }
        }
    }
}
