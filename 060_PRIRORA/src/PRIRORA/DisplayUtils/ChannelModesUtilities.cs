using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using Options;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    ///     Helpers for displaying channel mode and converting to and from the new (Assigner-compatible) structures
    /// </summary>
    public static class ChannelModesUtilities
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource( nameof( ChannelModesUtilities ) );
        private static readonly List<ChannelModes> validChannelModes;
        private static readonly Dictionary<Tuple<string, int>, ChannelModes> channelModesLookup = new Dictionary<Tuple<string, int>, ChannelModes>();

        /// <summary>
        /// Only enum fields whose attribute is present and true land in this set; fields marked
        /// with false are treated like unmarked ones.
        /// </summary>
        private static readonly HashSet<ChannelModes> hasTopSpeakers =
            new HashSet<ChannelModes>( AttributeHelpers.GetFromEnumEntries<ChannelModes, HasTopSpeakersAttribute>()
                                                       .Where( kvp => kvp.Value != null )
                                                       .Where( kvp => kvp.Value.HasTopSpeakers )
                                                       .Select( kvp => kvp.Key ) );

        private static readonly HashSet<ChannelModes> hasSideSpeakers =
            new HashSet<ChannelModes>( AttributeHelpers.GetFromEnumEntries<ChannelModes, HasSideSpeakersAttribute>()
                                                       .Where( kvp => kvp.Value != null )
                                                       .Where( kvp => kvp.Value.HasSideSpeakers )
                                                       .Select( kvp => kvp.Key ) );

        /// <summary>
        ///     Static constructor to fill ValidChannelModes (reads the enum that declares the modes).
        /// </summary>
        static ChannelModesUtilities()
        {
            // Runs after the field initialisers above, so both speaker sets are already filled
            // when the modes are filtered here.
            validChannelModes = new List<ChannelModes>();

            // Get list of valid ChannelModes entries in canonical order
            foreach( var mode in (ChannelModes[])Enum.GetValues( typeof( ChannelModes ) ) )
            {
                // Modes without a FormatId are keyed by an empty name and their leg count, e.g.
                // EightWide becomes ("", 8).
                var formatId = GetFormatId( mode );
                var formatName = formatId != null ? formatId.Name : string.Empty;
                var numLegs = GetNumLegs( mode );

                // Add throws if two modes share a name and leg count. Two enum names with the same
                // value would both yield that value and trip this as well.
                channelModesLookup.Add( new Tuple<string, int>( formatName, numLegs ), mode );

                // Add the ones that we don't filter away
                if( !hasTopSpeakers.Contains( mode ) || Options.Options.SupportsTopSpeakers )
                {
                    // A mode with top and side speakers is kept only when both options support
                    // them.
                    if( !hasSideSpeakers.Contains( mode ) || Options.Options.SupportsSideSpeakers )
                    {
                        validChannelModes.Add( mode );
                    }
                }
            }
        }

        /// <summary>
        ///     Gets a read-only list of the valid ChannelModes entries.
        /// </summary>
        /// <remarks>
        ///     The list excludes modes with top or side speakers unless the options support them.
        /// </remarks>
        public static IReadOnlyList<ChannelModes> ValidChannelModes => validChannelModes;

        /// <summary>
        ///     Gets the Assigner format enum entry and name and number of components for a ChannelModes entry
        /// </summary>
        public static FormatId GetFormatId( ChannelModes channelMode )
        {
            // The numbers are channel counts: e.g. "5.1" is 5 + 1 = 6 and "7.1.4" is 7 + 1 + 4 =
            // 12.
            switch( channelMode )
            {
                case ChannelModes.Mono:
                    return new FormatId( "Mono", 1 );

                case ChannelModes.Stereo:
                    return new FormatId( "Stereo", 2 );

                case ChannelModes.LCR:
                    return new FormatId( "LCR", 3 );

                case ChannelModes.FourNought:
                    return new FormatId( "4.0", 4 );

                case ChannelModes.FiveOne:
                    return new FormatId( "5.1", 6 );

                case ChannelModes.SevenOne:
                    return new FormatId( "7.1", 8 );

                case ChannelModes.FiveOneTwo:
                    return new FormatId( "5.1.2", 8 );

                case ChannelModes.FiveOneFour:
                    return new FormatId( "5.1.4", 10 );

                case ChannelModes.SevenOneTwo:
                    return new FormatId( "7.1.2", 10 );

                case ChannelModes.SevenOneFour:
                    return new FormatId( "7.1.4", 12 );

                case ChannelModes.FourZeroFour:
                    return new FormatId( "4.0.4", 8 );

                default:
                    // The wide and None modes have no format and return null. GetNumLegs and the
                    // static constructor depend on that null.
                    return null;
            }
        }

        /// <summary>
        ///     Gets the number of component legs for any ChannelModes enum entry
        /// </summary>
        public static int GetNumLegs( ChannelModes channelMode )
        {
            // Get number of components from FormatId

            var formatId = GetFormatId( channelMode );
            // The format's count wins, so a mode listed in both switches takes its count from
            // GetFormatId.
            if( formatId != null )
            {
                return formatId.NumComponents;
            }

            // Or do a switch for the single-string modes

            switch( channelMode )
            {
                case ChannelModes.None:
                    return 0;

                case ChannelModes.FourWide:
                    return 4;

                case ChannelModes.EightWide:
                    return 8;

                case ChannelModes.TwelveWide:
                    return 12;

                case ChannelModes.SixteenWide:
                    return 16;

                case ChannelModes.TwentyfourWide:
                    return 24;

                case ChannelModes.ThirtyTwoWide:
                    return 32;

                default:
                    // An unknown mode is logged and gives 0 legs, the same count as None.
                    Log.TraceEvent( TraceEventType.Error, 0, "GetNumLegs() passed unknown ChannelModes entry {0}", channelMode );
                    return 0;
            }
        }

        /// <summary>
        /// Gets the Description of a ChannelModes entry.
        /// </summary>
        public static string GetChannelModeDescription( ChannelModes mode )
        {
            return mode.ToDescription();
        }

        /// <summary>
        /// Gets the ChannelModes entry for the specified format name and number of components.
        /// Returns ChannelModes.None if not found.
        /// </summary>
        public static ChannelModes GetChannelMode( string formatName, int numLegs )
        {
            // A null name is looked up as empty, so (null, 8) finds the same mode as ("", 8),
            // which is EightWide.
            if( !channelModesLookup.TryGetValue( new Tuple<string, int>( formatName ?? string.Empty, numLegs ), out var mode ) )
            {
                mode = ChannelModes.None;
                Log.TraceEvent( TraceEventType.Error, 0, "Failed to find ChannelModes for \"{0}\", {1}", formatName, numLegs );
            }

            return mode;
        }
    }
}
