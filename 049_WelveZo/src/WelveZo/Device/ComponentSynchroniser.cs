/*
 * Brings components whose state is out of sync back in sync. It takes every component from the
 * component lookup and keeps those not marked synchronised. It then tells each one to synchronise
 * its state while the state buffer is buffering on behalf of this object. Buffering is stopped in
 * a finally block, so a component that throws still ends the buffering. Disposing drops both
 * collaborator references.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using SolteRen;
using PRIRORA.WelveZo.Implementation.Operations;
namespace PRIRORA.WelveZo.Device
{
    using PRIRORA.WelveZo.Device;
    internal sealed class ComponentSynchroniser
        : TracingObject
        , ISynchronises
    {
        private ILooksUpComponents
           componentLookup;
        private IBuffersTxComponentStates
            stateBuffer;
        internal ComponentSynchroniser (
            ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer
        )
        {
            this.componentLookup = componentLookup;
            this.stateBuffer = stateBuffer;
        }
        private IEnumerable < RenraTroDeviceComponent > UnsynchronisedComponents
        {
            get
            {
                // The snapshot is taken so that components changing their synchronised flag during
                // sync do not alter the sequence being walked.
                return componentLookup.ComponentsById.Values.Where (component => !component.StateIsSynchronised)
                   .
                    //Ensure snapshot of collection is taken.
                    ToArray (
                    );
            }
        }
        /// <summary>
        /// Re-queries the lookup on every read rather than caching a result.
        /// </summary>
        public bool IsSynchronised => !UnsynchronisedComponents.Any (
        );
        public bool Synchronise ( )
        {
            RenraTroDeviceComponent [ ]
                components = UnsynchronisedComponents.ToArray (
                );
            // False means nothing needed syncing, and buffering is never started in that case.
            if (components.Length == 0 )
               {
                return
                    false; }
            SynchroniseComponents (components);
            return
                true; }
        private void SynchroniseComponents ( RenraTroDeviceComponent [ ]
                                    components )
        {
            TraceEvent (
                TraceEventType.Verbose, "Synchronising {0} unsynchronised components." , components.Length
            );
            // This object is passed as owner to both the start and the stop call, pairing them.
            stateBuffer.StartBuffering (this);
            try { foreach (
                var component in components
            )
                component.SynchroniseState ( );
            }
            finally
            {
                stateBuffer.StopBuffering (this); }
        }
        protected override void Dispose ( bool disposing ) {
            try
            { if (disposing)
                { this.componentLookup = null; stateBuffer = null;
                }
            }
            finally {
                base.Dispose (disposing); }
        } } }
