/*
 * Picks the subject-to-domain mapper for a subject style and passes the same session context to
 * each mapper.
 */
using System;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;


namespace RoutingEngine.ClientServices
{
    internal static class SubjectStyleExtensions
    {
        public static SubjectsToDomainsMapper CreateSubjectsToDomainsMapper(this SubjectStyle subjectStyle, ISessionContext sessionContext)
        {
            switch (subjectStyle)
            {
                case SubjectStyle.Style_Unknown:
                    // Unknown style throws InvalidOperationException, and unnamed enum values
                    // throw ArgumentOutOfRangeException, so every caller gets a mapper or an
                    // exception.
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.Single:
                    return new SingleSubjectToDomainsMapper(sessionContext);
                case SubjectStyle.Range:
                    return new SubjectRangeToDomainsMapper(sessionContext);
                case SubjectStyle.Arbitrary:
                    // This mapper converts subjects one at a time and drops those that give no
                    // domain.
                    return new ArbitrarySubjectsToDomainsMapper(sessionContext);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
