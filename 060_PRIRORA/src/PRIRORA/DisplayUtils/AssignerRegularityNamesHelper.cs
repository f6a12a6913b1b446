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
        private static readonly SeverityTraceSource Log = new SeverityTraceSource( nameof( AssignerRegularityNamesHelper ), SourceLevels.Information );

        /// <summary>
        /// These names feed the reverse lookup, so two regularities sharing a name make that name
        /// ambiguous. Afl and AflOutput both use "AFL" here.
        /// </summary>
        private static readonly IReadOnlyDictionary<AssignerRegularity, string> Names = new Dictionary<AssignerRegularity, string>
                                                                                        {
                                                                                            { AssignerRegularity.Notset, "Not Set" },
                                                                                            { AssignerRegularity.Strippable, "Strip" },
                                                                                            { AssignerRegularity.Tile, "Fader Tile" },
                                                                                            { AssignerRegularity.ControlSurface, "Control Surface" },
                                                                                            { AssignerRegularity.Standalone, "Console" },
                                                                                            { AssignerRegularity.InputChannel, "Input Channel" },
                                                                                            { AssignerRegularity.DryInputChannel, "Dry Input Channel" },
                                                                                            { AssignerRegularity.Aux, "Aux" },
                                                                                            { AssignerRegularity.DryAux, "Dry Aux" },
                                                                                            { AssignerRegularity.Stem, "Stem" },
                                                                                            { AssignerRegularity.DryStem, "Dry Stem" },
                                                                                            { AssignerRegularity.Master, "Master" },
                                                                                            { AssignerRegularity.DryMaster, "Dry Master" },
                                                                                            { AssignerRegularity.RackObject, "Rack Object" },
                                                                                            { AssignerRegularity.RackSlot, "Rack Slot" },
                                                                                            { AssignerRegularity.Rack, "Rack" },
                                                                                            { AssignerRegularity.RackMeter, "Rack Meter" },
                                                                                            { AssignerRegularity.Vca, "VCA" },
                                                                                            { AssignerRegularity.SoloBus, "Solo Bus" },
                                                                                            { AssignerRegularity.SoloChannel, "Solo Channel" },
                                                                                            { AssignerRegularity.MatrixChannel, "Matrix Channel" },
                                                                                            { AssignerRegularity.MatrixBus, "Matrix" },
                                                                                            { AssignerRegularity.Talkback, "Talkback Channel" },
                                                                                            { AssignerRegularity.TrackBus, "Track Bus" },
                                                                                            { AssignerRegularity.MixMinus, "Mix Minus" },
                                                                                            { AssignerRegularity.Afl, "AFL" },
                                                                                            { AssignerRegularity.Pfl, "PFL" },
                                                                                            { AssignerRegularity.ToneBus, "Tone Bus" },
                                                                                            { AssignerRegularity.IdentBus, "Ident Bus" },
                                                                                            { AssignerRegularity.AutoMixGroup, "Auto Mix Group" },
                                                                                            { AssignerRegularity.LocalControlSurface, "Local Control Surface" },
                                                                                            { AssignerRegularity.RemoteControlSurface, "Remote Control Surface" },
                                                                                            { AssignerRegularity.DawController, "DAW" },
                                                                                            { AssignerRegularity.DawChannel, "DAW Channel" },
                                                                                            { AssignerRegularity.TbGroup, "TB Group" },
                                                                                            { AssignerRegularity.OscPath, "OSC Path" },
                                                                                            { AssignerRegularity.MonitorSection, "Monitor Section" },
                                                                                            { AssignerRegularity.SpeakerEquipped, "Studio Monitor" },
                                                                                            { AssignerRegularity.ControlPlus, "PRIRORA12" },
                                                                                            { AssignerRegularity.Analogue, "Analogue" },
                                                                                            { AssignerRegularity.Digital, "Digital" },
                                                                                            { AssignerRegularity.Playback, "Playback" },
                                                                                            { AssignerRegularity.TalkbackInput, "Talkback" },
                                                                                            { AssignerRegularity.MonitorSelect, "Monitor Bus" },
                                                                                            { AssignerRegularity.Line, "Line" },
                                                                                            { AssignerRegularity.Headphones, "Headphone" },
                                                                                            { AssignerRegularity.AflOutput, "AFL" },
                                                                                            { AssignerRegularity.OcpInputChannel, "OCP Input Channel" },
                                                                                            { AssignerRegularity.OcpDryInputChannel, "OCP Dry Input Channel" },
                                                                                            { AssignerRegularity.OcpAux, "OCP Aux" },
                                                                                            { AssignerRegularity.OcpDryAux, "OCP Dry Aux" },
                                                                                            { AssignerRegularity.OcpStem, "OCP Stem" },
                                                                                            { AssignerRegularity.OcpDryStem, "OCP Dry Stem" },
                                                                                            { AssignerRegularity.OcpMaster, "OCP Master" },
                                                                                            { AssignerRegularity.OcpDryMaster, "OCP Dry Master" },
                                                                                            { AssignerRegularity.OcpSoloChannel, "OCP Solo Channel" },
                                                                                            { AssignerRegularity.OcpMatrixChannel, "OCP Matrix Channel" },
                                                                                            { AssignerRegularity.OcpTalkback, "OCP Talkback Channel" },
                                                                                            { AssignerRegularity.OcpTrackBus, "OCP Track Bus" },
                                                                                            { AssignerRegularity.OcpMixMinus, "OCP Mix Minus" },
                                                                                            { AssignerRegularity.OcpAfl, "OCP AFL" },
                                                                                            { AssignerRegularity.OcpPfl, "OCP PFL" },
                                                                                            { AssignerRegularity.OcpToneBus, "OCP Tone Bus" },
                                                                                            { AssignerRegularity.OcpIdentBus, "OCP Ident Bus" }
                                                                                        };

        // A few replacement names that we can use when space is limited.
        private static readonly IReadOnlyDictionary<AssignerRegularity, string> ShorterNames = new Dictionary<AssignerRegularity, string>
                                                                                               {
                                                                                                   { AssignerRegularity.InputChannel, "Channel" },
                                                                                                   { AssignerRegularity.DryInputChannel, "Dry Channel" },
                                                                                                   { AssignerRegularity.SoloChannel, "Solo Chan" },
                                                                                                   { AssignerRegularity.MatrixChannel, "Matrix Chan" },
                                                                                                   { AssignerRegularity.Talkback, "Talkback Chan" },
                                                                                                   { AssignerRegularity.DawChannel, "DAW Chan" },
                                                                                                   { AssignerRegularity.OcpInputChannel, "OCP Channel" },
                                                                                                   { AssignerRegularity.OcpDryInputChannel, "OCP Dry Channel" },
                                                                                                   { AssignerRegularity.OcpSoloChannel, "OCP Solo Chan" },
                                                                                                   { AssignerRegularity.OcpMatrixChannel, "OCP Matrix Chan" },
                                                                                                   { AssignerRegularity.OcpTalkback, "OCP Talkback Chan" }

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
            // GetValues returns every defined value of the enum, so the scan takes in regularities
            // that have no display name too; those are keyed by their enum name.
            foreach( var entry in (AssignerRegularity[])AssignerRegularity.GetValues( typeof( AssignerRegularity ) ) )
            {
                // Only regularities with valid regulars are added to the reverse lookup.
                if( AssignerRegularityHelper.AnyValidRegulars( entry ) )
                {
                    // Regularities without a name in Names are keyed by their enum name.
                    var fullDisplayName = entry.FullDisplayName();
                    if( tempKeywords.ContainsKey( fullDisplayName ) )
                    {
                        // A clash stores null rather than either regularity, so that GetRegularity
                        // can report the name as ambiguous. A third regularity with the same name
                        // leaves it null.
                        tempKeywords[ fullDisplayName ] = null;
                        var message = $"{nameof( AssignerRegularityNamesHelper )} duplicate name {fullDisplayName} when building reverse lookup";
                        // On live and broadcast builds a duplicate fails an assertion; on other
                        // builds it is only logged.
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

                    var shorterDisplayName = entry.ShorterFullDisplayName();
                    // Skips a shorter name equal to the full one, so a regularity never clashes
                    // with itself.
                    if( shorterDisplayName != fullDisplayName )
                    {
                        if( tempKeywords.ContainsKey( shorterDisplayName ) )
                        {
                            // A shorter name may clash with another regularity's full name; this
                            // too leaves null.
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

            // Published only when complete, as a read-only view of the finished table.
            activeKeywords = tempKeywords;
        }

        /// <summary>
        /// Returns the display name for the regularity, or the regularity name
        /// if there's no display name set up.
        /// </summary>
        public static string FullDisplayName( this AssignerRegularity regularity )
        {
            // An unlisted regularity returns its enum name; that name is also used as its key in
            // the reverse lookup.
            return Names.ContainsKey( regularity ) ? Names[ regularity ] : regularity.ToString();
        }

        /// <summary>
        /// Returns the shorter display name for the regularity if there's one (or the regular display name if not).
        /// </summary>
        public static string ShorterFullDisplayName( this AssignerRegularity regularity )
        {
            // Only the few entries in ShorterNames differ; every other regularity uses its full
            // name.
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
            // On other product families the call asserts, then still goes on with the lookup.
            if( !Options.Options.IsLiveFamily && !Options.Options.IsBroadcastFamily )
            {
                PriroraAssert.Fail( $"{nameof( AssignerRegularityNamesHelper )}.{nameof( GetRegularity )}() shouldn't be used." );
            }

            // The lookup is case-sensitive. A null displayName throws from the dictionary.
            if( activeKeywords.TryGetValue( displayName, out var regularity ) )
            {
                if( !regularity.HasValue )
                {
                    // The assertion does not stop the method here, so an ambiguous name continues
                    // and becomes the default value.
                    PriroraAssert.Fail( $"{nameof( AssignerRegularityNamesHelper )}.{nameof( GetRegularity )}() called with {nameof( displayName )} {displayName} which maps to more than one Regularity." );
                }
            }
            else
            {
                // Unknown names map to Notset.
                regularity = AssignerRegularity.Notset;
            }

            // A null entry from an ambiguous name turns into the enum's default value here.
            return regularity.GetValueOrDefault();
        }
    }
}
