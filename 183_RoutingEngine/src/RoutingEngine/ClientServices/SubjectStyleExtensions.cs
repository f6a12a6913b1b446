/*
 * Picks the subject-to-domain mapper class that matches a subject style and creates it with the
 * given session context.
 */
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	/// <summary>
	/// Helper class for obtaining <see cref="SubjectsToDomainsMapper"/> types based on <see cref="SubjectStyle"/> values.
	/// </summary>
	internal static class SubjectStyleExtensions 
    {
        public static SubjectsToDomainsMapper CreateSubjectsMapper(this SubjectStyle style, ISessionContext context) {
            PriroraAssert.Assert(context != null, "context is null");

            // Individual, Consecutive and Arbitrary each get their own mapper. None throws
            // InvalidOperationException because a style must be given. Any value outside these
            // named cases throws ArgumentOutOfRangeException.
            switch (style) {
                case SubjectStyle.None:
                    throw new System.InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.Individual:
                    return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.Consecutive:
                    return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.Arbitrary:
                    return new ArbitrarySubjectsToDomainsMapper(context);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
