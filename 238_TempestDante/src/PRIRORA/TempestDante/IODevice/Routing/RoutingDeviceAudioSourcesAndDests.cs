using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Provides an immutable data object identifying <see cref="Sources"/> and <see cref="Dests"/> exposed by 
    /// <see cref="RoutingDevice"/>.
    /// </summary>
    public class RoutingDeviceAudioSourcesAndDests : EphemeralObject
    {
        /// <summary>
        /// All three fields are nulled by Dispose; a null field is the only disposed marker the
        /// getters check.
        /// </summary>
        private RoutingDevice categoryListAndlastSyncObject;
        private IDanteAudioSource[] activeVariableAndrootName;
        private IDanteAudioDest[] previousGeneratorAndrootName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingDeviceAudioSourcesAndDests"/> 
        /// class that provides all <see cref="RoutingDevice"/>'s <paramref name="sources"/> and
        /// <paramref name="dests"/> for <paramref name="routingDevice"/>.
        /// </summary>
        /// <param name="routingDevice">The <see cref="RoutingDevice"/> whose <paramref name="sources"/> 
        /// and <paramref name="dests"/> are provided by this instance.</param>
        /// <param name="sources">All the <see cref="IDanteAudioSource"/>s of 
        /// <paramref name="routingDevice"/>.</param>
        /// <param name="dests">All the <see cref="IDanteAudioDest"/>s of <paramref name="routingDevice"/>.</param>
        public RoutingDeviceAudioSourcesAndDests(RoutingDevice routingDevice, IDanteAudioSource[] sources, 
            IDanteAudioDest[] dests)
        {
            categoryListAndlastSyncObject = routingDevice;
            activeVariableAndrootName = sources;
            previousGeneratorAndrootName = dests;
        }

        /// <summary>
        /// Gets the <see cref="RoutingDevice"/> whose <see cref="Sources"/> and <see cref="Dests"/> are provided by
        /// this instance.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed; see <see cref="IDisposable.Dispose"/>.</exception>
        public RoutingDevice RoutingDevice
        {
            get
            {
                // Read the field once into a local so a concurrent Dispose between the check and
                // the return cannot yield null.
                var procSampleErrorVariable = categoryListAndlastSyncObject;
                if (procSampleErrorVariable == null)
                    throw new ObjectDisposedException("AudioSourcesAndDests");

                return procSampleErrorVariable;
            }
        }

        /// <summary>
        /// Gets all the <see cref="IDanteAudioSource"/>s of <see cref="RoutingDevice"/>.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed; see <see cref="IDisposable.Dispose"/>.</exception>
        public IDanteAudioSource[] Sources
        {
            get
            {
                IDanteAudioSource[] writerNatureVariable = activeVariableAndrootName;
                if (writerNatureVariable == null)
                    throw new ObjectDisposedException("AudioSourcesAndDests");

                // Returns a shallow copy, so callers cannot reorder or replace entries in the
                // shared array; the elements themselves are shared.
                return (IDanteAudioSource[]) writerNatureVariable.Clone();
            }
        }

        /// <summary>
        /// Gets all the <see cref="IDanteAudioDest"/>s of <see cref="RoutingDevice"/>.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed; see <see cref="IDisposable.Dispose"/>.</exception>
        public IDanteAudioDest[] Dests
        {
            get
            {
                IDanteAudioDest[] destsVariable = previousGeneratorAndrootName;
                if (destsVariable == null)
                    throw new ObjectDisposedException("AudioSourcesAndDests");

                // Shallow copy for the same reason as Sources; each call allocates a new array.
                return (IDanteAudioDest[]) destsVariable.Clone();
            }
        }

        /// <summary>
        /// Releases the bulky parts of <see cref="RoutingDeviceAudioSourcesAndDests"/>.
        /// <para>
        /// This member overrides <see cref="EphemeralObject.Dispose(Boolean)"/>.
        /// </para>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The try/finally guarantees the base Dispose runs even if clearing the fields throws.
            try
            {
                // Only explicit disposal clears the references; the finalizer path leaves managed
                // fields untouched.
                if (disposing)
                {
                    categoryListAndlastSyncObject = null;
                    activeVariableAndrootName = null;
                    previousGeneratorAndrootName = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
