/*
 * Gives a path one switch per talkback group that adds the path's talkback on/off source to that
 * group or removes it. VectorDictionary builds the switches, taking each group from the centre
 * section and the source from the path's TalkbackInjectBlock. Each LineTable keeps its group,
 * source and index and, on a state change, calls QuoteGroup when ON or SortComponent when OFF.
 * TextFileStream is a separate dim level knob that reports changes to its TalkbackInjectBlock
 * through ReduceForm.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;


namespace AudioServer
{
    class LineTable : BoolGenericFunction
    {
        static readonly SeverityTraceSource LogSource = new SeverityTraceSource( "TalkbackGroupingFunction", SourceLevels.Warning );

        public LineTable( string name, AssignerRegularity regularity, int regular, int groupIndex, ClientDictionary source, DriveQueue talkbackGroup )
            : base( BoolValueEventArgs.False, false )
        {
            // Both references are required, because UpdateHardware passes source to talkbackGroup
            // without a null test.
            PriroraAssert.Assert( source != null );
            PriroraAssert.Assert( talkbackGroup != null );

            this.groupIndex    = groupIndex;
            this.source        = source;
            this.talkbackGroup = talkbackGroup;
            SetFunctions( new SwitchGenericAssignerFunction( name, regularity, regular, groupIndex,
                GroupLegends.GetLegends( groupIndex ),
                this ),
                new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
                new NoGenericGrouping( this ) );
        }

        protected override void UpdateHardware()
        {
            var isOn = CurrentBoolValue.BoolValue;
            LogSource.TraceEvent( TraceEventType.Verbose, 0,
                "UpdateOnTalkbackGroupingStateChanged called for group {0}, new state {1}.", groupIndex, isOn );
            // ON adds the source to the group and OFF removes it; the same source object must be
            // passed both times.
            if ( isOn )
            {
                talkbackGroup.QuoteGroup( source );
            }
            else
            {
                talkbackGroup.SortComponent( source );
            }
        }

        private readonly DriveQueue talkbackGroup;
        private readonly ClientDictionary source;
        private readonly int groupIndex;
        static readonly FormattedLegendCache GroupLegends = new FormattedLegendCache(
            new[] { "{0}" } );
    }

    /// <summary>
    /// One LineTable is stored per talkback group, with the group regular used as both the function
    /// index and its legend.
    /// </summary>
    class VectorDictionary : ProcessingBlock
    {
        public VectorDictionary( AssignerRegularity regularity, int regular, AutoSection autoSection, Path path, LedColourType ledColour = LedColourType.Orange )
            : base( regularity, regular, autoSection, ledColour, false, false )
        {
            EmulatorInfo talkbackGroups = TempestCentreSection.EarlyAccess.ConnectPath;
            // The null-conditional yields null when the path has no TalkbackInjectBlock, and
            // LineTable's assertion then fails, so the path must contain that block.
            ClientDictionary source = (path.GetProcessingBlock( Path.ProcessingBlockType.TalkbackInjectBlock ) as TalkbackInjectBlock)?.TalkbackOnOffSwitchFunction;
            foreach ( int index in AssignerRegularityHelper.AllRegulars( AssignerRegularity.PerTalkbackGroup ) )
            {
                DriveQueue talkbackGroup = talkbackGroups.CheckComponent( index );
                StoreFunction( new LineTable( "TalkbackGrouping", regularity, regular, index, source, talkbackGroup ) );
            }
        }
    }

    /// <summary>
    /// Dim level knob for a TalkbackInjectBlock; its value is stored in the showfile with path
    /// processing and grouped master/slave.
    /// </summary>
    class TextFileStream : RealGenericFunction
    {
        /// <summary>
        /// Takes regular before regularity, unlike the other constructors in this document, and
        /// passes them to the knob in the usual order.
        /// </summary>
        public TextFileStream( string name, int regular, AssignerRegularity regularity, int index, RealValueEventArgs initialValue, TalkbackInjectBlock owner )
            : base( initialValue, -60, 0, double.NaN, double.NaN, false )
        {
            SetFunctions( new KnobGenericAssignerFunction( name, regularity, regular, index, DisplayAs.DisplayAsGain, new[] { "Dim", "TB Dim" }, this ),
                new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.PathProcessing ),
                new OffsetRelativeMasterSlaveGenericGrouping( this ) );

            this.owner = owner;
        }

        /// <summary>
        /// Only notifies the owner; ReduceForm has to read the current dim value back itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.ReduceForm();
        }

        private readonly TalkbackInjectBlock owner;
    }
}
