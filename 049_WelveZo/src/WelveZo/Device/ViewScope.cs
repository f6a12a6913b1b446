/*
 * Finds the components whose state is not synchronised, through the component lookup, and asks
 * each one to synchronise while the state buffer is held with this instance as owner.
 * IsSynchronised is true when no such component exists. Synchronise returns false without touching
 * the buffer when there is nothing to do, and true after a round of synchronisation.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Synchronisation aspect for <see cref="RenraTroDeviceComponent"/>-s.
    /// </summary>
    internal sealed class ViewScope : ToolbarCollection, ISynchronises
    {
        private ILooksUpComponents componentLookup;
        private IBuffersTxComponentStates stateBuffer;

        internal ViewScope(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
        {
            this.componentLookup = componentLookup;
            this.stateBuffer = stateBuffer;
        }

        /// <summary>
        /// Recomputed on every access from a fresh ComponentsById snapshot, so IsSynchronised and
        /// Synchronise each query the lookup anew.
        /// </summary>
        private IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents => componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray();

        public bool IsSynchronised => !UnsynchronisedComponents.Any();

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

        private void SynchroniseComponents(RenraTroDeviceComponent[] components)
        {
            ResolveDatabase(System.Diagnostics.TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

            // Buffering wraps the whole loop so that state updates from all components are
            // gathered while the buffer is held.
            stateBuffer.StartBuffering(this);
            try
            {
                foreach (var component in components)
                {
                    component.SynchroniseState();
                }
            }
            finally
            {
                // The finally block releases the buffer even if a component throws, so buffering
                // is never left started by this owner.
                stateBuffer.StopBuffering(this);
            }
        }

        protected override void CloseResource(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Both references are cleared on disposal, and any later call fails with a
                    // NullReferenceException.
                    componentLookup = null;
                    stateBuffer = null;
                }
            }
            finally
            {
                base.CloseResource(disposing);
            }
        }
    }
}
