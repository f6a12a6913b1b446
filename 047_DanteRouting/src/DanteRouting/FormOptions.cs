namespace PRIRORA.DanteRouting
{
    using System;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting.IO;

    /// <summary>Base for builders of audio routables; building is not supported here.</summary>
    /// <seealso cref="IBuildsAudioRoutables" />
    internal abstract class FormOptions : IBuildsAudioRoutables
    {
        #region -- Constructor --
        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected FormOptions() : base()
        {
        }
        #endregion

        #region -- Event Handling --
        /// <summary>Occurs when [built routable sources and dests].</summary>
        public abstract event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;
        #endregion

        #region -- Public/Protected Methods --
        /// <summary>Checks whether routing objects have been built for a device.</summary>
        /// <param name="routingDevice">The routing device.</param>
        /// <returns><c>true</c> if built, <c>false</c> otherwise.</returns>
        bool IBuildsAudioRoutables.HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Attempts to build the routing objects for a device.</summary>
        /// <param name="routingDevice">The routing device.</param>
        /// <returns><c>true</c> if built ok, <c>false</c> otherwise.</returns>
        bool IBuildsAudioRoutables.TryBuildRoutingObjects(RoutingDevice routingDevice)
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
