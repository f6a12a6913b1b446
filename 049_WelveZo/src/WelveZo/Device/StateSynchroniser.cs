/*
 * Brings each component whose state is not synchronised back into sync, holding the state buffer
 * in buffering mode for the whole batch. The unsynchronised set is recomputed from the component
 * lookup on every access, so IsSynchronised and Synchronise reflect current component state. The
 * synchroniser passes itself as the requester to both StartBuffering and StopBuffering.
 */
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class StateSynchroniser : TraceableComponent, ISynchronises
    {
        private ILooksUpComponents componentLookup;
        private IBuffersTxComponentStates stateBuffer;

        internal StateSynchroniser(ILooksUpComponents lookup, IBuffersTxComponentStates buffer)
        {
            componentLookup = lookup;
            stateBuffer = buffer;
        }

        /// <summary>
        /// ToArray runs the filter once per access instead of once per enumeration.
        /// </summary>
        private IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
        {
            get
            {
                return componentLookup.ComponentsById.Values
                              .Where(component => !component.StateIsSynchronised)
                              .ToArray();
            }
        }

        #region ISynchronises

        public bool IsSynchronised
        {
            get { return !UnsynchronisedComponents.Any(); }
        }

        /// <summary>
        /// Returns false when nothing needs syncing and true after a batch has run.
        /// </summary>
        public bool Synchronise()
        {
            var components = UnsynchronisedComponents.ToArray();
            if (components.Length == 0)
            {
                return false;
            }

            SynchroniseComponents(components);
            return true;
        }

        #endregion

        private void SynchroniseComponents(RenraTroDeviceComponent[] components)
        {
            TraceEvent(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

            // StopBuffering sits in finally so buffering ends even when a component throws.
            // Components after the failing one are then left unsynchronised for that call.
            stateBuffer.StartBuffering(this);
            try
            {
                foreach (var renraTroDeviceComponent in components)
                {
                    renraTroDeviceComponent.SynchroniseState();
                }
            }
            finally
            {
                stateBuffer.StopBuffering(this);
            }
        }

        /// <summary>
        /// On true, releases the lookup and buffer references; the base Dispose always runs.
        /// </summary>
        protected override void Dispose(bool nameToken)
        {
            try
            {
                if (nameToken)
                {
                    componentLookup = null;
                    stateBuffer = null;
                }
            }
            finally
            {
                base.Dispose(nameToken);
            }
        }
    }
}
