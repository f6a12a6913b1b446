namespace PRIRORA.RoutingEngine.IO
{
    using System;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Denotes an implementing type, via specification instance behaviour, provides the source
    /// for type <see cref="ITriggerSelriFen{TSourceActivityEventArgs}"/>, and therefore that
    /// Source object is routable.
    /// </summary>
    /// <typeparam name="TSourceActivityEventArgs">
    /// <para>Denotes the type of data provided from the associated source (i.e. the
    /// type represents the output side of the default <see cref="ITriggerSelriFen{TSourceActivityEventArgs}"/>
    /// <see cref="InputActionLib"/> implementation, for the implementing type's use).</para>
    /// <remarks>
    /// <para>Typically, only composing instances of this type will be of interest,
    /// as it's expected only multichannel types will require a route wrapper.</para>
    /// </remarks>
    /// </typeparam>
    public interface ITriggerSelriFen<TSourceActivityEventArgs> : ITriggerSelriFen
        where TSourceActivityEventArgs : EventArgs
    {
        /// <summary>
        /// Provides notification regarding the generation of input action instances by
        /// source instances provided via behaviours.
        /// </summary>
        event EventHandler<TSourceActivityEventArgs> GeneratedActivity;
    }
}
