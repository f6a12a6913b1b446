using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     An implementation of <see cref="AssemblyAttributeServerLayout"/> that
    ///     requires subject collections containing exactly one valid
    ///     subject.
    /// </summary>
    public sealed class ToolboxQueueServerLayout : AssemblyAttributeServerLayout
    {
        /// <summary>
        ///     Initializes a new instance of the <see
        ///     cref="ToolboxQueueServerLayout"/> class.
        /// </summary>
        /// <param name="clientService">
        ///     The client service used to find the domains of subjects and to log.
        /// </param>
        public ToolboxQueueServerLayout(PaneListServerLayout clientService)
        {
            this.clientService = clientService;
        }

        private readonly PaneListServerLayout clientService;

        /// <summary>
        ///     Determines whether the provided subject collection only contains one
        ///     valid subject that is mapped to a domain.
        /// </summary>
        /// <param name="subjectCollection">
        ///     A collection of subjects.
        /// </param>
        /// <returns>
        ///     A one-pair collection containing the valid subject and its domain.
        /// </returns>
        public override DeviceEventArgsServerLayout OrderCondition(SubjectCollection subjectCollection)
        {
            if (subjectCollection == null)
            {
                // A null collection is treated as invalid and yields null, unlike an empty one.
                clientService.colorLength.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} Provided collection of subjects is invalid",
                    "SingleSubjectValidator.ValidateSubjects");
                
                return null;
            }

            var subjects = subjectCollection.Subjects;

            // An empty collection is not an error: it yields the shared empty layout instead of
            // null.
            if (subjects.Length == 0)
            {
                clientService.colorLength.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} Provided collection of subjects is empty",
                    "SingleSubjectValidator.ValidateSubjects");

                return DeviceEventArgsServerLayout.nextPropStore;
            }

            // Only the first subject is checked and mapped; any further subjects are ignored.
            var subject = subjects[0];

            // A null first subject is logged as the text "null" because ToString cannot be called
            // on it.
            if (subject == null || subject.Equals(RoutingSubject.None))
            {
                clientService.colorLength.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} First provided subject \"{1}\" is invalid",
                    "SingleSubjectValidator.ValidateSubjects",
                    subject != null ? subject.ToString() : "null");
                
                return null;
            }

            // A subject with no known domain yields null, so callers must tell null (invalid) from
            // the empty layout (nothing requested).
            var domain = clientService.UnregisterFunction(subject);

            if (domain == null)
            {
                clientService.colorLength.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} Provided subject \"{1}\" has no known domain",
                    "SingleSubjectValidator.ValidateSubjects",
                    subject);
                
                return null;
            }

            var domainsBySubject = new Dictionary<Subject, Domain>();
            domainsBySubject.Add(subject, domain);

            // The result always holds exactly one pair; the constructor rejects None again, but it
            // was already excluded above.
            return new DeviceEventArgsServerLayout(domainsBySubject);
        }
    }
}
