/*
 * Picks the subject-to-domain mapper for a session from its SubjectStyle. Each defined style gets
 * its own mapper, and each new mapper shares the given context. ArbitraryGrouping gets the mapper
 * that keeps only subjects whose context lookup yields a domain.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class BuilderFactoryOutlineAttribute
    {
        public static SubjectsToDomainsMapper SearchActivity(this SubjectStyle subjectStyle,
            ISessionContext context)
        {
            PriroraAssert.Assert(context != null, "context is null");

            switch (subjectStyle)
            {
                // An unset style is a caller error and is reported separately from an enum value
                // this switch does not know, which falls to the default case.
                case SubjectStyle.Undefined:
                    throw new System.InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.SingleExpansion:
                    return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.RangeExpansion:
                    return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.ArbitraryGrouping:
                    return new DockingPaneHelperOutlineAttribute(context);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
