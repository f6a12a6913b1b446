using System;

using PRIRORA.NetworkTypes.Routing;
using PRIRORA.Routing.Remote;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Contains the subjects and associated service addresses and ports that service requests for those subjects.
    /// </summary>
    public class SubjectCollectionEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="SubjectCollectionEventArgs"/> class.
        /// </summary>
        /// <param name="subjects">
        /// The <see cref="SubjectCollection"/> for which an update notification is being sent to
        /// services clients.
        /// </param>
        public SubjectCollectionEventArgs(SubjectCollection subjects)
        { this.Subjects = subjects; }

        /// <summary>
        /// Gets the collection of <see cref="Subject">subjects</see> and the services that
        /// service requests for those subjects.
        /// </summary>
        public SubjectCollection Subjects { get; private set; }
    }
}
