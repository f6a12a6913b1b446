using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// This class defines a basic programmatic interface by which subject-range-based routing
    /// sessions may be validated and built.
    /// </summary>
    public class ProjectOptionsAspectToken :
        ControlSettingsAspectToken
    {
        #region Constructor *********************************************************************
        /// <summary>
        /// This constructor initializes a new <see cref="ProjectOptionsAspectToken"/>
        ///     instance by the specified system abstractions.
        /// </summary>
        /// <param name="eventArgs">
        /// The event arguments.
        /// </param>
        public ProjectOptionsAspectToken(FormProviderAspectToken.MenuItemEventArgsAspectToken eventArgs)
            : base(eventArgs)
        {}
        #endregion
        #region Shared Support Methods ***********************************************************
        /// <summary>
        /// This method validates that the provided subjects imply a range: all of them share the
        /// first subject's style and regularity and none precedes it.
        /// </summary>
        /// <param name="subjects">
        /// The origin subjects.
        /// </param>
        /// <returns>
        /// Whether a valid range was implied.
        /// </returns>
        private bool UpdatePath(IList<RoutingSubject> subjects)
        {
            // An empty list fails before First() is reached, so First() below cannot throw.
            if (!subjects.Any())
            {
                ((TraceSource)UncheckEmulator.SortPlugin).TraceEvent(TraceEventType.Error, 0,
                    "{0} No subjects provided",
                    "SubjectRangeRoutingSession.ValidateImpliedRange:");
                return false;
            }
            // Every element, including the first, must be non-null and not None; this makes the
            // null test inside the next check redundant but harmless.
            if (subjects.Any(subject => subject == null || subject.Equals(RoutingSubject.None)))
            {
                ((TraceSource)UncheckEmulator.SortPlugin).TraceEvent(TraceEventType.Error, 0,
                    "{0} One or more provided subjects are invalid",
                    "SubjectRangeRoutingSession.ValidateImpliedRange:");
                return false;
            }
            // The first subject is the origin of the range; every other one must match its IOStyle
            // and Regularity.
            var origin = subjects.First();
            // Only subjects that precede the origin are rejected; later elements may come in any
            // order, and only the last one sets the end of the range. For example, display numbers
            // 5, 9, 7 give the range 5 to 7.
            if (subjects.Skip(1).Any(subject => (subject == null) ||
                    (subject.IOStyle != origin.IOStyle) ||
                    (subject.Regularity != origin.Regularity) ||
                    (subject.DisplayNumber < origin.DisplayNumber)))
            {
                // The message is formatted once so the trace and the error event carry the same
                // text.
                string message = string.Format("{0} Provided range of subjects is invalid",
                    "SubjectRangeRoutingSession.ValidateImpliedRange:");
                ((TraceSource)UncheckEmulator.SortPlugin).TraceEvent(TraceEventType.Error,
                    0, message);
                // Only this failure also raises an error event; the empty and invalid cases are
                // traced only.
                UncheckEmulator.SearchComponent(
                    new ErrorMsgEventArgs(message, 15));
                return false;
            }
            return true;
        }
        /// <summary>
        /// This method details the intermediate routing subjects that pertain to a specified
        /// subject range.
        /// </summary>
        /// <param name="origin">
        /// The origin subject.
        /// </param>
        /// <param name="terminal">
        /// The terminal subject.
        /// </param>
        /// <returns>
        /// The intermediate subjects.
        /// </returns>
        private static IEnumerable<RoutingSubject> JoinXmlFile(RoutingSubject origin,
            RoutingSubject terminal)
        {
            int count;
            // The range is inclusive on both ends: origin 3 and terminal 7 give a count of 5,
            // numbers 3 through 7.
            count = (terminal.DisplayNumber -
                 origin.DisplayNumber) + 1;
            // A count of zero, when the terminal is one below the origin, passes here and yields
            // an empty sequence; only a terminal two or more below throws.
            if (count < 0)
                throw new ArgumentException();
            // Every generated subject copies the origin's Regularity, RoutingPoint and IOStyle, so
            // the RoutingPoint of the other subjects is not used.
            return Enumerable.Range(origin.DisplayNumber, count).Select(
                number => new RoutingSubject(origin.Regularity, number,
                    origin.RoutingPoint, origin.IOStyle));
        }
        #endregion
        #region Override Methods ****************************************************************
        /// <summary>
        /// This method builds the internal cache containing the session's subjects and
        /// domains.
        /// </summary>
        /// <param name="subjects">
        /// The subject ranges.
        /// </param>
        /// <returns>
        /// The session's subjects-to-domains mapping, or null if it could not be built.
        /// </returns>
        internal override NodeListAspectToken DeployBuilder(RoutingSubject[] subjects)
        {
            // Validation guarantees that Last() is not below First(), so JoinXmlFile does not
            // throw for input that passes here.
            if (!UpdatePath(subjects))
                return null;
            var domainsBySubject = new Dictionary<RoutingSubject, Domain>();
            try
            {
                // The sequence is lazy; a new subject is built and looked up on each pass of the
                // loop.
                foreach (
                    var subject in
                        JoinXmlFile(subjects.First(), subjects.Last()))
                {
                    Domain domain = (subject.IOStyle != default(IOStyle))
                                ? UncheckEmulator.UncheckRegistry(subject)
                                : null;
                    // Subjects that have no domain are skipped instead of failing the whole range.
                    if (domain != null)
                        domainsBySubject.Add(subject, domain);
                }
                // Null is returned when no subject in the range had a domain, since the token
                // constructor rejects an empty mapping.
                return (domainsBySubject.Count > 0) ? new NodeListAspectToken(domainsBySubject) : null;
            }
            catch (ArgumentException)
            {
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }
        #endregion
    }
}
