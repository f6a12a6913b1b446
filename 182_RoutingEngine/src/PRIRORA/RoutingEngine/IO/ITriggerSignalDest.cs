namespace PRIRORA.RoutingEngine.IO
{
    using System;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Denotes an implementing type is a routable destination for trigger signal sources.
    /// </summary>
    /// <typeparam name="TTriggerSelriFen">Type of the feeding trigger selrifen.</typeparam>
    /// <typeparam name="TSourceActivityEventArgs">Type of data provided from the associated sources.</typeparam>
    public interface ITriggerSignalDest<TTriggerSelriFen, TSourceActivityEventArgs> : ITriggerSignalDest, IRoutable
        where TTriggerSelriFen : ITriggerSelriFen<TSourceActivityEventArgs>
        where TSourceActivityEventArgs : EventArgs, NetworkTypes.InputActionLib.ISpecifiesInputActionData
    {
        /// <summary>
        /// Gets the summer combining the activity of the feeding sources.
        /// </summary>
        SourceSummer<TTriggerSelriFen, TSourceActivityEventArgs> SourceSummer { get; }
    }
}
