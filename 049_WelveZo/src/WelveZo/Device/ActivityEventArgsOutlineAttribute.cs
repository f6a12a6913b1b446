/*
 * Finds components whose state is not yet synchronised through the component lookup and
 * synchronises them one after another while the state buffer buffers on this object's behalf.
 * Synchronise reports whether it found any work, so a caller can repeat it until it returns false;
 * IsSynchronised answers the same question without acting. The lookup and buffer come in at
 * construction and are released on dispose, so calls belong before Dispose.
 */
namespace PRIRORA.WelveZo.Device
{
    using System.Diagnostics;
    using System.Linq;
    using global::PRIRORA.WelveZo.Device;

    internal sealed class ActivityEventArgsOutlineAttribute : DriveManagerOutlineAttribute, ISynchronises
    {
        private ILooksUpComponents componentLookup;

        private IBuffersTxComponentStates stateBuffer;

        internal ActivityEventArgsOutlineAttribute(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
        {
            this.componentLookup = componentLookup;
            this.stateBuffer = stateBuffer;
        }

        public bool IsSynchronised
        {
            get
            {
                // Any stops at the first match, but the property below first copies the whole
                // filtered set into an array.
                return !UnsynchronisedComponents.Any();
            }
        }

        private System.Collections.Generic.IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
        {
            get
            {
                // ToArray takes a snapshot, so later changes to the lookup do not affect a pass
                // that is already running.
                return componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray();
            }
        }

        public bool Synchronise()
        {
            // Taken once, so the count that is logged and the components that are synchronised are
            // the same set.
            var unsynchronised = UnsynchronisedComponents.ToArray();
            if (unsynchronised.Length == 0)
            {
                return false;
            }

            SynchroniseComponents(unsynchronised);
            return true;
        }

        private void SynchroniseComponents(RenraTroDeviceComponent[] components)
        {
            DetachCondition(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);
            // Start and Stop are paired through finally, so buffering ends even when a component
            // throws. This object is the owner passed to both calls.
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
                stateBuffer.StopBuffering(this);
            }
        }

        protected override void CleanOutline(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    componentLookup = null;
                    stateBuffer = null;
                }
            }
            finally
            {
                base.CleanOutline(disposing);
            }
        }
    }
}
