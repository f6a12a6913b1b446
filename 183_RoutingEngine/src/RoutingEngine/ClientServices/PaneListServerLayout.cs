using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     Represents the client service that resolves subjects to domains.
    /// </summary>
    public interface PaneListServerLayout
    {
        /// <summary>
        ///     Gets the logger used by this client service.
        /// </summary>
        /// <value>
        ///     The logger.
        /// </value>
        /// <remarks>
        ///     Since this service is injected inside many different
        ///     other classes, a reliable pointer to a particular trace
        ///     source might not always be available in those classes.
        ///     Therefore they can use this property to acquire a logger.
        /// </remarks>
        TraceSource colorLength { get; }

        /// <summary>
        ///     Gets the intent layout model used when clients
        ///     need to get the current layout i.e. in order to populate
        ///     the layout UX element
        /// </summary>
        /// <value>
        ///     The router layout.
        /// </value>
        Layers AllocatePage { get; }

        /// <summary>
        /// Unlike its neighbours, this member has no doc comment; its role follows only from its
        /// type.
        /// </summary>
        TemplateListServerLayout AddPackage { get; }

        /// <summary>
        ///     Raises an event to notify all subscribers that one or more
        ///     devices have been connected or disconnected.
        /// </summary>
        /// <param name="eventArgs">
        ///     Contains all detailing which subject are connected or disconnected.
        /// </param>
        /// <remarks>
        ///     This method is called by an object that monitors the connected
        ///     devices to the server.
        /// </remarks>
        void FormatSymbol(MsgEventArgs eventArgs);

        /// <summary>
        ///     Retrieves the domain associated with the specified subject.
        /// </summary>
        /// <param name="subject">
        ///     A subject whose domain to find.
        /// </param>
        /// <returns>
        ///     The domain associated with the specified subject or <see langword="null"/>
        ///     if this collection contains no pair with the specified subject.
        /// </returns>
        Domain UnregisterFunction(Subject subject);
    }
}
