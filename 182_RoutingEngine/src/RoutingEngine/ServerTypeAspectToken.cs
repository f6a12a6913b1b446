using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// This class defines a basic programmatic interface by which singular routing sessions may
    /// be validated and built.
    /// </summary>
    public class ServerTypeAspectToken : ControlSettingsAspectToken
    {
        #region Constructor *********************************************************************
        /// <summary>
        /// This constructor initializes a new <see cref="ServerTypeAspectToken"/> instance by
        /// the specified system abstractions.
        /// </summary>
        /// <param name="eventArgs">
        /// The event arguments.
        /// </param>
        public ServerTypeAspectToken(FormProviderAspectToken.MenuItemEventArgsAspectToken eventArgs)
            : base(eventArgs)
        {}
        #endregion
        #region Override Methods ****************************************************************
        /// <summary>
        /// This method builds the internal cache containing the session's subjects and
        ///     domains.
        /// </summary>
        /// <param name="subjects">
        /// The subjects; only the first one is used.
        /// </param>
        /// <returns>
        /// The session's subjects-to-domains mapping, or null if it could not be built.
        /// </returns>
        internal override NodeListAspectToken DeployBuilder(RoutingSubject[] subjects)
        {
            RoutingSubject subject;
            Domain domain;
            Dictionary<RoutingSubject, Domain> domainsBySubject;
            // Null or empty input is logged as a warning and yields null rather than an exception;
            // callers must handle null.
            if (subjects == null || subjects.Length == 0)
            {
                UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Warning, 0,
                    "{0} Provided collection of subjects is invalid",
                    "SingleSubjectRoutingSession.BuildRoutingSubjectCache");
                return null;
            }
            // Only the first subject is used; any further elements are ignored without a trace.
            subject = subjects[0];
            // Null and None are both rejected; the message writes "null" so the formatter never
            // sees a null argument.
            if (subject == null || subject.Equals(RoutingSubject.None))
            {
                UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Warning, 0,
                    "{0} First provided subject \"{1}\" is invalid",
                    "SingleSubjectRoutingSession.BuildRoutingSubjectCache",
                    (subject == null) ? "null" : subject.ToString());
                return null;
            }
            // A subject with the default IOStyle is never looked up and is handled as having no
            // domain.
            domain = (subject.IOStyle != default(IOStyle))
                    ? UncheckEmulator.UncheckRegistry(subject)
                    : null;
            // A missing domain is logged at Information level, not Warning, and still returns
            // null.
            if (domain == null)
            {
                UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Information, 0,
                    "{0} Provided routing subject \"{1}\" has no known domain",
                    "SingleSubjectRoutingSession.BuildRoutingSubjectCache", subject);
                return null;
            }
            // The single pair is wrapped in a dictionary because the token constructor needs a
            // nonempty mapping without None keys, which the checks above already ensure.
            domainsBySubject = new Dictionary<RoutingSubject, Domain>();
            domainsBySubject.Add(subject, domain);
            return new NodeListAspectToken(domainsBySubject);
        }
        #endregion
    }
}
