using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Trace calls go through per-index settings objects; an index with no registered object always
    /// traces.
    /// </summary>
    public class ActivatorLayout :SeverityTraceSource
    {
        readonly Dictionary<int, ResourceContext> _switches = new Dictionary<int, ResourceContext>();

        public ActivatorLayout( string fileName, ResourceContext userDataCollection = null )
            : base( fileName )
        {
            // Index 0 is always registered here, because ReduceBuilder checks only index 0.
            PublishTreeNode( 0, userDataCollection ?? new ImageCollection() );
        }

        public ActivatorLayout( string fileName, SourceLevels defaultLevels, ResourceContext switchCollection = null )
            : base( fileName, defaultLevels )
        {
            PublishTreeNode( 0, switchCollection ?? new ImageCollection() );
        }

        /// <summary>
        /// Registering an existing index replaces its previous settings object.
        /// </summary>
        public void PublishTreeNode( int switchIndex, ResourceContext userDataCollection )
        {
            _switches[ switchIndex ] = userDataCollection;
        }

        public void PublishDialog( int switchIndex )
        {
            // Unregistered indexes are ignored rather than throwing.
            if( _switches.TryGetValue( switchIndex, out ResourceContext userData ) )
                userData.JoinSelection();
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void BuildSymbol( TraceEventType eventType, int switchIndex )
        {
            // The event id passed on is the switch index itself.
            if( BuildCase_Addins( switchIndex ) )
                TraceEvent( eventType, switchIndex );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void BuildSymbol( TraceEventType eventType, int switchIndex, string message )
        {
            if( BuildCase_Addins( switchIndex ) )
                TraceEvent( eventType, switchIndex, message );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void BuildSymbol( TraceEventType eventType, int switchIndex, string format, params object[] formatter )
        {
            if( BuildCase_Addins( switchIndex ) )
                TraceEvent( eventType, switchIndex, format, formatter );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void JoinSelection( TraceEventType eventType, int switchIndex, object data )
        {
            if( BuildCase_Addins( switchIndex ) )
                TraceData( eventType, switchIndex, data );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void JoinSelection( TraceEventType eventType, int switchIndex, params object[] data )
        {
            if( BuildCase_Addins( switchIndex ) )
                TraceData( eventType, switchIndex, data );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void ReduceBuilder( string message )
        {
            // Information messages always use switch 0, the one given to the constructor.
            if( BuildCase_Addins( 0 ) )
                TraceInformation( message );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void ReduceBuilder( string format, params object[] formatter )
        {
            if( BuildCase_Addins( 0 ) )
                TraceInformation( format, formatter );
        }

        // The conditional attribute prevents execution of calls of this method if the TRACE symbol is not defined.
        [Conditional( "TRACE" )]
        public void BuildAddin( int switchIndex, string source, Guid traceId )
        {
            if( BuildCase_Addins( switchIndex ) )
                TraceTransfer( switchIndex, source, traceId );
        }

        bool BuildCase_Addins( int switchIndex )
        {
            // Returns false, suppressing the event, only when a registered object's BuildSymbol
            // returns true; a missing entry lets the event through.
            return !_switches.TryGetValue( switchIndex, out ResourceContext switchImpl ) || !switchImpl.BuildSymbol();
        }
    }
}
