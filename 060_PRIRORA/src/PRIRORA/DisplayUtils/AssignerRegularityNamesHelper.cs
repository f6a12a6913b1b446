/*
 * Turns AssignerRegularity values into user-facing names and back again. Two static tables supply
 * a full name for each regularity and, for a handful of channel-like ones, a shorter name.
 * FullDisplayName and ShorterFullDisplayName read these tables and fall back to the enum member
 * name. The static constructor builds the reverse table once from both name forms of every
 * regularity that AnyValidRegulars accepts, and it marks any string claimed by more than one
 * regularity with null. GetRegularity then resolves a string through that table, returning NotSet
 * for unknown strings and asserting on ambiguous ones. The static field initializers run before
 * the constructor body, so both name tables are ready when it calls the name methods.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Options;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides names to use to end users for the assigner regularities and converts
    /// from a display name (as a string) to a regularity.
    /// </summary>
    public static class AssignerRegularityNamesHelper
    {
        /// <summary>
        /// Information level, because duplicate names outside the Live and Broadcast families are
        /// only reported through this source rather than asserted.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource( nameof( AssignerRegularityNamesHelper ), SourceLevels.Information );

        /// <summary>
        /// Full names keyed by regularity. Not every member has to be present, because absent ones
        /// fall back to ToString in FullDisplayName. Values need not be unique: PerAflBus and
        /// PerPrirora12AflBus both read "AFL", which is why the reverse lookup has to cope with
        /// duplicates.
        /// </summary>
        private static readonly IReadOnlyDictionary<AssignerRegularity, string> Names = new Dictionary<AssignerRegularity, string>
                                                                                        {
                                                                                            { AssignerRegularity.NotSet, "Not Set" },
                                                                                            { AssignerRegularity.PerStrip, "Strip" },
                                                                                            { AssignerRegularity.PerBay, "Fader Tile" },
                                                                                            { AssignerRegularity.PerSurface, "Control Surface" },
                                                                                            { AssignerRegularity.PerConsole, "Console" },
                                                                                            { AssignerRegularity.PerChan, "Input Channel" },
                                                                                            { AssignerRegularity.PerDryChan, "Dry Input Channel" },
                                                                                            { AssignerRegularity.PerAux, "Aux" },
                                                                                            { AssignerRegularity.PerDryAux, "Dry Aux" },
                                                                                            { AssignerRegularity.PerStem, "Stem" },
                                                                                            { AssignerRegularity.PerDryStem, "Dry Stem" },
                                                                                            { AssignerRegularity.PerMaster, "Master" },
                                                                                            { AssignerRegularity.PerDryMaster, "Dry Master" },
                                                                                            { AssignerRegularity.PerRackObject, "Rack Object" },
                                                                                            { AssignerRegularity.PerRackSlot, "Rack Slot" },
                                                                                            { AssignerRegularity.PerRack, "Rack" },
                                                                                            { AssignerRegularity.PerSlaveRackMeter, "Rack Meter" },
                                                                                            { AssignerRegularity.PerVca, "VCA" },
                                                                                            { AssignerRegularity.PerSoloBus, "Solo Bus" },
                                                                                            { AssignerRegularity.PerSoloChan, "Solo Channel" },
                                                                                            { AssignerRegularity.PerMatrixChan, "Matrix Channel" },
                                                                                            { AssignerRegularity.PerMatrix, "Matrix" },
                                                                                            { AssignerRegularity.PerTalkbackChan, "Talkback Channel" },
                                                                                            { AssignerRegularity.PerTrackBus, "Track Bus" },
                                                                                            { AssignerRegularity.PerMixMinus, "Mix Minus" },
                                                                                            { AssignerRegularity.PerAflBus, "AFL" },
                                                                                            { AssignerRegularity.PerPflBus, "PFL" },
                                                                                            { AssignerRegularity.PerToneBus, "Tone Bus" },
                                                                                            { AssignerRegularity.PerIdentBus, "Ident Bus" },
                                                                                            { AssignerRegularity.PerAutoMixGroup, "Auto Mix Group" },
                                                                                            { AssignerRegularity.PerLocalAutomatedSurface, "Local Control Surface" },
                                                                                            { AssignerRegularity.PerRemoteAutomatedSurface, "Remote Control Surface" },
                                                                                            { AssignerRegularity.PerControlledDaw, "DAW" },
                                                                                            { AssignerRegularity.PerDawChan, "DAW Channel" },
                                                                                            { AssignerRegularity.PerTalkbackGroup, "TB Group" },
                                                                                            { AssignerRegularity.PerOscControlPath, "OSC Path" },
                                                                                            { AssignerRegularity.PerMonitorSection, "Monitor Section" },
                                                                                            { AssignerRegularity.PerStudioMonitor, "Studio Monitor" },
                                                                                            { AssignerRegularity.PerPrirora12Unit, "PRIRORA12" },
                                                                                            { AssignerRegularity.PerPrirora12AnalogueInput, "Analogue" },
                                                                                            { AssignerRegularity.PerPrirora12DigitalInput, "Digital" },
                                                                                            { AssignerRegularity.PerPrirora12PlaybackReturn, "Playback" },
                                                                                            { AssignerRegularity.PerPrirora12TalkbackChan, "Talkback" },
                                                                                            { AssignerRegularity.PerPrirora12MonitorOut, "Monitor Bus" },
                                                                                            { AssignerRegularity.PerPrirora12LineOut, "Line" },
                                                                                            { AssignerRegularity.PerPrirora12HeadphoneOut, "Headphone" },
                                                                                            { AssignerRegularity.PerPrirora12AflBus, "AFL" },
                                                                                            { AssignerRegularity.PerDspChan, "OCP Input Channel" },
                                                                                            { AssignerRegularity.PerDspDryChan, "OCP Dry Input Channel" },
                                                                                            { AssignerRegularity.PerDspAux, "OCP Aux" },
                                                                                            { AssignerRegularity.PerDspDryAux, "OCP Dry Aux" },
                                                                                            { AssignerRegularity.PerDspStem, "OCP Stem" },
                                                                                            { AssignerRegularity.PerDspDryStem, "OCP Dry Stem" },
                                                                                            { AssignerRegularity.PerDspMaster, "OCP Master" },
                                                                                            { AssignerRegularity.PerDspDryMaster, "OCP Dry Master" },
                                                                                            { AssignerRegularity.PerDspSoloChan, "OCP Solo Channel" },
                                                                                            { AssignerRegularity.PerDspMatrixChan, "OCP Matrix Channel" },
                                                                                            { AssignerRegularity.PerDspTalkbackChan, "OCP Talkback Channel" },
                                                                                            { AssignerRegularity.PerDspTrackBus, "OCP Track Bus" },
                                                                                            { AssignerRegularity.PerDspMixMinus, "OCP Mix Minus" },
                                                                                            { AssignerRegularity.PerDspAflBus, "OCP AFL" },
                                                                                            { AssignerRegularity.PerDspPflBus, "OCP PFL" },
                                                                                            { AssignerRegularity.PerDspToneBus, "OCP Tone Bus" },
                                                                                            { AssignerRegularity.PerDspIdentBus, "OCP Ident Bus" }
                                                                                        };

        // A few replacement names that we can use when space is limited.
        private static readonly IReadOnlyDictionary<AssignerRegularity, string> ShorterNames = new Dictionary<AssignerRegularity, string>
                                                                                               {
                                                                                                   { AssignerRegularity.PerChan, "Channel" },
                                                                                                   { AssignerRegularity.PerDryChan, "Dry Channel" },
                                                                                                   { AssignerRegularity.PerSoloChan, "Solo Chan" },
                                                                                                   { AssignerRegularity.PerMatrixChan, "Matrix Chan" },
                                                                                                   { AssignerRegularity.PerTalkbackChan, "Talkback Chan" },
                                                                                                   { AssignerRegularity.PerDawChan, "DAW Chan" },
                                                                                                   { AssignerRegularity.PerDspChan, "OCP Channel" },
                                                                                                   { AssignerRegularity.PerDspDryChan, "OCP Dry Channel" },
                                                                                                   { AssignerRegularity.PerDspSoloChan, "OCP Solo Chan" },
                                                                                                   { AssignerRegularity.PerDspMatrixChan, "OCP Matrix Chan" },
                                                                                                   { AssignerRegularity.PerDspTalkbackChan, "OCP Talkback Chan" }

                                                                                               };

        // A dictionary mapping a regularity display name back to the regularity.
        private static readonly IReadOnlyDictionary<string, AssignerRegularity?> activeKeywords;

        /// <summary>
        /// Static constructor initializes the tables used above.
        /// </summary>
        static AssignerRegularityNamesHelper()
        {
            // Initialize reverse lookup table
            var tempKeywords = new Dictionary<string, AssignerRegularity?>();
            // Enum.GetValues, reached here through the enum type, yields members in ascending
            // numeric order, so when two regularities share a name it is the later one that finds
            // the key already present. Members that fail AnyValidRegulars never enter the table,
            // so their names resolve to NotSet in GetRegularity.
            foreach( var entry in (AssignerRegularity[])AssignerRegularity.GetValues( typeof( AssignerRegularity ) ) )
            {
                // Only regularities with valid regulars are added to the reverse lookup.
                if( AssignerRegularityHelper.AnyValidRegulars( entry ) )
                {
                    // Both name forms come from the public name methods, so the reverse table
                    // always matches the text users are shown, including the ToString fallback.
                    var fullDisplayName = entry.FullDisplayName();
                    if( tempKeywords.ContainsKey( fullDisplayName ) )
                    {
                        // A name seen twice keeps its key but loses its value, and null marks it
                        // as ambiguous. A third claimant finds the key again and the value stays
                        // null, so the ambiguity is never undone. Example: if PerAflBus and
                        // PerPrirora12AflBus both pass the filter, "AFL" ends up mapped to null.
                        tempKeywords[ fullDisplayName ] = null;
                        var message = $"{nameof( AssignerRegularityNamesHelper )} duplicate name {fullDisplayName} when building reverse lookup";
                        // Live and Broadcast builds treat a duplicate as an assertion failure.
                        // Other families only log it, which matches GetRegularity, since that
                        // method itself asserts when it is used outside these two families.
                        if( Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily )
                        {
                            PriroraAssert.Fail( message );
                        }
                        else
                        {
                            Log.TraceEvent( TraceEventType.Information, message );
                        }
                    }
                    else
                    {
                        tempKeywords.Add( fullDisplayName, entry );
                    }

                    // Shorter names share one key space with full names, so a short name can
                    // collide with another regularity's full name and is checked in the same way.
                    var shorterDisplayName = entry.ShorterFullDisplayName();
                    // Where a regularity has no entry in ShorterNames, its shorter name equals its
                    // full one, and skipping it here avoids flagging the regularity as a duplicate
                    // of itself. Example: PerAux gives "Aux" both ways and is added once, while
                    // PerChan adds both "Input Channel" and "Channel".
                    if( shorterDisplayName != fullDisplayName )
                    {
                        if( tempKeywords.ContainsKey( shorterDisplayName ) )
                        {
                            tempKeywords[ shorterDisplayName ] = null;
                            var message = $"{nameof( AssignerRegularityNamesHelper )} duplicate name {shorterDisplayName} when adding shorter name to reverse lookup";
                            if( Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily )
                            {
                                PriroraAssert.Fail( message );
                            }
                            else
                            {
                                Log.TraceEvent( TraceEventType.Information, message );
                            }
                        }
                        else
                        {
                            tempKeywords.Add( shorterDisplayName, entry );
                        }
                    }
                }
            }

            // Assigned once here and not changed afterwards; the Dictionary is only reachable
            // through the read-only interface.
            activeKeywords = tempKeywords;
        }

        /// <summary>
        /// Returns the display name for the regularity, or the regularity name
        /// if there's no display name set up.
        /// </summary>
        public static string FullDisplayName( this AssignerRegularity regularity )
        {
            // The fallback keeps the result non-null. For example, a regularity missing from
            // Names, such as PerDspRackObject, returns its member name "PerDspRackObject".
            return Names.ContainsKey( regularity ) ? Names[ regularity ] : regularity.ToString();
        }

        /// <summary>
        /// Returns the shorter display name for the regularity if there's one (or the regular display name if not).
        /// </summary>
        public static string ShorterFullDisplayName( this AssignerRegularity regularity )
        {
            // Only the channel entries listed in ShorterNames give a different result. For
            // example, PerDawChan gives "DAW Chan", while PerVca falls through to its full name
            // "VCA".
            if( ShorterNames.TryGetValue( regularity, out var shorterName ) )
            {
                return shorterName;
            }

            return FullDisplayName( regularity );
        }

        /// <summary>
        /// Returns the regularity associated with the specified display name string.
        /// The string is in the full or shorter form.
        /// </summary>
        public static AssignerRegularity GetRegularity( this string displayName )
        {
            // Outside the Live and Broadcast families this asserts but does not return early, so
            // if the assertion returns, the lookup below still runs.
            if( !Options.Options.IsLiveFamily && !Options.Options.IsBroadcastFamily )
            {
                PriroraAssert.Fail( $"{nameof( AssignerRegularityNamesHelper )}.{nameof( GetRegularity )}() shouldn't be used." );
            }

            // The lookup is an exact, case-sensitive match against the stored full and shorter
            // names: "Channel" and "Input Channel" both yield PerChan, but "channel" does not. The
            // underlying Dictionary rejects a null displayName with an ArgumentNullException.
            if( activeKeywords.TryGetValue( displayName, out var regularity ) )
            {
                // A null value means several regularities share this name, so there is no single
                // answer.
                if( !regularity.HasValue )
                {
                    PriroraAssert.Fail( $"{nameof( AssignerRegularityNamesHelper )}.{nameof( GetRegularity )}() called with {nameof( displayName )} {displayName} which maps to more than one Regularity." );
                }
            }
            else
            {
                // Unknown names, and names of regularities filtered out by AnyValidRegulars, map
                // to NotSet rather than failing.
                regularity = AssignerRegularity.NotSet;
            }

            // After the assertion, an ambiguous name yields default(AssignerRegularity), the
            // enum's zero value.
            return regularity.GetValueOrDefault();
        }
    }
}
