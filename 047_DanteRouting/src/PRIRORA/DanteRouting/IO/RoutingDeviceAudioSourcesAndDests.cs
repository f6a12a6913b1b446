/*
 * Bundles one RoutingDevice with arrays of its audio sources and dests, and lets the bundle be
 * invalidated by disposal, after which every property throws ObjectDisposedException.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.IO
{
    public class RoutingDeviceAudioSourcesAndDests : DisposableObject
    {
        #region Private Fields -----------------------------------------------

        private RoutingDevice routingDevice;
        private IDanteAudioSource[] sources;
        private IDanteAudioDest[] dests;

        #endregion

        #region Constructors -------------------------------------------------

        /// <summary>
        /// The arrays are stored, not copied, so later changes the caller makes to them show
        /// through Sources and Dests. Passing null makes that property act as if the object were
        /// disposed.
        /// </summary>
        public RoutingDeviceAudioSourcesAndDests(RoutingDevice routingDevice,
                                                 IDanteAudioSource[] sources,
                                                 IDanteAudioDest[] dests)
        {
            this.routingDevice = routingDevice;
            this.sources = sources;
            this.dests = dests;
        }

        #endregion

        #region Public Properties --------------------------------------------

        public RoutingDevice RoutingDevice =>
            routingDevice ?? throw new ObjectDisposedException("AudioSourcesAndDests");

        /// <summary>
        /// Clone gives a shallow copy, so callers may change the returned array without affecting
        /// this object, but its elements are the same source objects.
        /// </summary>
        public IDanteAudioSource[] Sources =>
            (IDanteAudioSource[])(sources ?? throw new ObjectDisposedException("AudioSourcesAndDests")).Clone();

        public IDanteAudioDest[] Dests =>
            (IDanteAudioDest[])(dests ?? throw new ObjectDisposedException("AudioSourcesAndDests")).Clone();

        #endregion

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Clearing the references is what makes the properties throw, and the finally
                // block still runs the base disposal.
                if (canDisposeManagedResources)
                {
                    routingDevice = null;
                    sources = null;
                    dests = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
