/*
 * Queues pending component states in arrival order under one lock and hands them out wrapped in
 * operation Arguments. When a state is buffered, the latest queued entry on the same channel is
 * removed first, but only if it matches parameter and ownership domain and the new component is
 * validated by bulk status. The new entry is then appended and BufferNonEmpty is raised. The pull
 * methods wrap all entries, or the first N, in a successful-load Arguments and leave the rest
 * queued. Disposal empties the queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation.Operations;
using OperationResult = PRIRORA.WelveZo.Implementation.Operations.Result;
namespace PRIRORA.WelveZo.Device
{
    using System;

    using PRIRORA.WelveZo.Device;

    internal sealed class TxComponentStateBuffer
        : TracingObject
    {
        private readonly object syncRoot = new object (
        );
        /// <summary>
        /// A list rather than a map keeps arrival order and lets the same component appear more
        /// than once.
        /// </summary>
        private readonly List < KeyValuePair < RenraTroDeviceComponent , object > >
            bufferedStates = new List < KeyValuePair < RenraTroDeviceComponent , object > > (
            );
        public TxComponentStateBuffer ( )
        {
        }
        internal bool HasBufferedStates ( )
        {
            lock (syncRoot)
                return bufferedStates.Count > 0;
        }
        internal Arguments PullBufferedStates ( )
        {
            Arguments
                arguments = null;
            // Wrapping, tracing and clearing share one lock, so a concurrent BufferStates cannot
            // add an entry that is then cleared without being pulled; an empty queue still yields
            // an Arguments, not null.
            lock (syncRoot)
               {
                arguments = new Arguments (
                    OperationResult.LoadSuccessful , FunctionOptionsDirectoryManager.SaveReference(
                ( bufferedStates ) , false )
                );
                TraceEvent (
                    TraceEventType.Verbose , "Pulling buffered states: {0}." , arguments
                );
                bufferedStates.Clear ( );
            }
            return arguments;
        }
        /// <summary>
        /// Example: with five entries queued and count 2, the first two are pulled and the other
        /// three stay in order. A count of 0 or below pulls nothing and keeps everything, and a
        /// count above the size pulls everything.
        /// </summary>
        internal Arguments PullBufferedStates ( int count )
        {
            Arguments
                arguments = null;
            lock (syncRoot)
               {
                // Both lists are built before the clear, since they are read from the buffer being
                // cleared.
                var pulled = bufferedStates.Take(count)
                    .ToList ( );
                var remaining = bufferedStates
                   .Skip (count)
                   .ToList ( );
                arguments = new Arguments (
                    OperationResult.LoadSuccessful , FunctionOptionsDirectoryManager.SaveReference( pulled , false )
                );
                TraceEvent (
                    TraceEventType.Verbose , "Pulling buffered states: {0}." , arguments
                );
                //Remove all elements.
                bufferedStates.Clear ( );
                //Add back the items beyond those requested.
                bufferedStates.AddRange  ( remaining );
            }
            return arguments;
        }
        internal bool BufferState ( RenraTroDeviceComponent component , object state )
        {
            return
                BufferStates (
                    new List < KeyValuePair < RenraTroDeviceComponent , object > > { new KeyValuePair < RenraTroDeviceComponent ,
                        object > ( component , state ) }
                );
        }
        internal bool BufferStates ( IEnumerable < KeyValuePair < RenraTroDeviceComponent , object > >
                                        states )
        {
            PriroraAssert.Assert (
                ( states != null )
            );
            lock (syncRoot)
               {
                foreach (var entry in states)
                   {
                    var component = entry.Key;
                    var state = entry.Value;
                    // Only the last entry on the same channel is checked. Example: with queue [A
                    // ch1 p1, B ch1 p2], a new bulk-validated C on ch1 p1 finds B; p2 differs, so
                    // nothing is removed and A stays alongside C.
                    var index = bufferedStates.FindLastIndex (
                        buffered => buffered.Key.Id.Channel == component.Id.Channel
                    );
                    // Replacement needs all of bulk-status validation on the new component, a
                    // same-channel hit, and equal parameter and ownership domain; otherwise older
                    // states accumulate.
                    if (component.IsValidatedByBulkStatus && ( index >= 0 ) &&
                         bufferedStates [ index ].Key.Id.ParameterId ==
                        component.Id.ParameterId && ( bufferedStates [ index ].Key.Id.OwnershipDomainId ==
                                                       component.Id.OwnershipDomainId ) )
                       {
                        TraceEvent (
                            TraceEventType.Verbose , "Removing previously Buffered State for {0}." ,
                            component
                        );
                        bufferedStates.RemoveAt ( index );
                    }
                    // Always appended at the end, even when the replaced entry sat earlier, so the
                    // replacement moves to the back of the queue.
                    bufferedStates.Add (
                        entry
                    );
                    TraceEvent (
                        TraceEventType.Verbose , "Buffered {0} for {1}." , state , component
                    );
                } } OnBufferNonEmpty ( ); return true; }
        /// <summary>
        /// Signal that the buffer state has become non empty.
        /// </summary>
        public event EventHandler BufferNonEmpty;
        /// <summary>
        /// Raised after every BufferStates call, outside the lock, even when an empty input added
        /// nothing.
        /// </summary>
        private void OnBufferNonEmpty ( ) {
            // Copying the delegate keeps a handler removed between the check and the call from
            // leaving it null.
            var handler = BufferNonEmpty;
            if (handler != null)
                handler ( this , EventArgs.Empty );
        }
        protected override void Dispose ( bool disposing ) {
            try
            {
                if (disposing)
                   {
                    lock (syncRoot)
                       {
                        bufferedStates.Clear (
                        );
                        // Returning inside try still runs the finally, so base disposal always
                        // happens.
                        return;
                    }
                } }
            finally {
                base.Dispose (disposing); } } } }
