namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.DanteRouting.IO;

    /// <summary>
    /// Base for looking up Dante audio routables by channel; the lookups themselves are not supported here.
    /// </summary>
    /// <seealso cref="ILooksUpAudioRoutablesByChannel" />
    internal abstract class OutlineEventArgs : ILooksUpAudioRoutablesByChannel
    {
        #region -- Constructor --
        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected OutlineEventArgs() : base()
        {
        }
       #endregion

        #region -- Public/Protected Methods --
        /// <summary>Gets audio sources and dests by routing device.</summary>
        /// <param name="routingDevice">The routing device.</param>
        /// <returns>The audio sources and dests routing device.</returns>
        RoutingDeviceAudioSourcesAndDests ILooksUpAudioRoutablesByChannel.GetAudioSourcesAndDests(RoutingDevice routingDevice)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Looks up a Dante audio source by channel.</summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The audio source.</returns>
        IDanteAudioSource ILooksUpAudioRoutablesByChannel.LookupAudioSource(TxChannel channel)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>Looks up a Dante audio dest by channel.</summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The audio dest.</returns>
        IDanteAudioDest ILooksUpAudioRoutablesByChannel.LookupAudioDest(RxChannel channel)
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
