namespace PRIRORA.RoutingEngine
{
    using System.ComponentModel;

    /// <summary>
    /// Describes the result of a routing action.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Denotes a client ID is unknown.
        /// </summary>
        [Description("unknown client")]
        UnknownClient,

        /// <summary>
        /// Denotes an Address is unknown.
        /// </summary>
        [Description("unknown address")]
        UnknownAddress,

        /// <summary>
        /// Denotes a Source is unknown.
        /// </summary>
        [Description("unknown source")]
        UnknownSource,

        /// <summary>
        /// Denotes a Destination is unknown.
        /// </summary>
        [Description("unknown destination")]
        UnknownDestination,

        /// <summary>
        /// Denotes a Route is unknown.
        /// </summary>
        [Description("unknown route")]
        UnknownRoute,

        /// <summary>
        /// Denotes a Node is unknown.
        /// </summary>
        [Description("unknown node")]
        UnknownNode,

        /// <summary>
        /// Denotes a Stream is unknown.
        /// </summary>
        [Description("unknown stream")]
        UnknownStream,

        /// <summary>
        /// Denotes the insufficient permission when considering source objects.
        /// </summary>
        [Description("insufficient source permission")]
        InsufficientSourcePermission,

        /// <summary>
        /// Denotes the insufficient permission when considering destination objects.
        /// </summary>
        [Description("insufficient destination permission")]
        InsufficientDestinationPermission,

        /// <summary>
        /// Denotes composing routing signal sets are incompatible.
        /// </summary>
        [Description("incompatible signals")]
        IncompatibleSignals,

        /// <summary>
        /// Denotes the insufficient resources are available for supporting a signal routing at the source.
        /// </summary>
        [Description("insufficient source resources")]
        InsufficientSourceResources,

        /// <summary>
        /// Denotes the insufficient resources are available for supporting a signal routing the destination.
        /// </summary>
        [Description("insufficient destination resources")]
        InsufficientDestinationResources,

        /// <summary>
        /// Denotes composing signal sets where any comparison produces different counts of mono signals.
        /// </summary>
        [Description("unmatched component count")]
        UnmatchedComponentCount,

        /// <summary>
        /// Denotes a route is already made between the selected source and destination.
        /// </summary>
        [Description("duplicate route")]
        DuplicateRoute,

        /// <summary>
        /// Denotes the change to an existing route is being applied via a replacing route.
        /// </summary>
        [Description("replacing existing route")]
        ReplacesExistingRoute,

        /// <summary>
        /// Denotes an invalid route.
        /// </summary>
        [Description("invalid route")]
        InvalidRoute,

        /// <summary>
        /// Denotes lacking a path where one is expected.
        /// </summary>
        [Description("invalid path")]
        InvalidPath,

        /// <summary>
        /// Denotes lacking a stream component where one is expected.
        /// </summary>
        [Description("invalid stream")]
        InvalidStream,

        /// <summary>
        /// The utilised signal (or other) component combination implied a route was not possible.
        /// </summary>
        [Description("no path")]
        NoPath,

        /// <summary>
        /// The utilised signal (or other) component combination implied a stream was not available.
        /// </summary>
        [Description("no stream")]
        NoStream,

        /// <summary>
        /// Denotes support for this cannot be found.
        /// </summary>
        [Description("not supported")]
        NotSupported,

        /// <summary>
        /// Denotes current resources are insufficient.
        /// </summary>
        [Description("insufficient resources")]
        InsufficientResources,

        /// <summary>
        /// Denotes a pre-existing signal or component identity.
        /// </summary>
        [Description("pre-existing")]
        PreExisting,

        /// <summary>
        /// Denotes the relevant Stream is in use.
        /// </summary>
        [Description("stream in use")]
        StreamInUse,

        /// <summary>
        /// Denotes a routing was inhibited.
        /// </summary>
        [Description("inhibited")]
        Inhibited,

        /// <summary>
        /// Denotes composing signals have mismatched sample rates.
        /// </summary>
        [Description("mismatched sample rate")]
        MismatchedSampleRates,

        /// <summary>
        /// Denotes an endpoint is restricted and (additional items) cannot be routed to the endpoint.
        /// </summary>
        [Description("restricted destination")]
        RestrictedDestination,

        /// <summary>
        /// Denotes a general error value, such as where more specific error is unknown.
        /// </summary>
        [Description("general error")]
        GeneralError,

        /// <summary>
        /// Denotes no outcome has been set.
        /// </summary>
        [Description("undefined")]
        Undefined,

        /// <summary>
        /// Denotes a signal that cannot be routed.
        /// </summary>
        [Description("invalid signal")]
        InvalidSignal,

        /// <summary>
        /// Denotes the action is waiting to be carried out.
        /// </summary>
        [Description("pending")]
        Pending,

        /// <summary>
        /// Denotes the action is queued.
        /// </summary>
        [Description("queued")]
        Queued,

        /// <summary>
        /// Denotes only part of the route could be made.
        /// </summary>
        [Description("partial route")]
        PartialRoute,

        /// <summary>
        /// Denotes the route is no longer in the route database.
        /// </summary>
        [Description("disconnected route")]
        DisconnectedRoute,

        /// <summary>
        /// Denotes the action is acceptable.
        /// </summary>
        [Description("OK")]
        Ok,
    }
}
