/*
 * Factory that chooses a mapper for a subject style. Single, Range and Arbitrary each get a new
 * mapper bound to the given session context. Invalid and any unlisted value throw, so a caller
 * must set the style before mapping.
 */
using System;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
namespace PRIRORA.RoutingEngine.ClientServices
{
    static class SubjectStyleExtensions
    {
        public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext context)
        {
            switch (style)
            {
                case SubjectStyle.Invalid:
                    {
                        throw new InvalidOperationException("Style of routing must be specified.");
                    }
                case SubjectStyle.Single:
                    {
                        return new SingleSubjectToDomainsMapper(context);
                    }
                case SubjectStyle.Range:
                    {
                        return new SubjectRangeToDomainsMapper(context);
                    }
                case SubjectStyle.Arbitrary:
                    {
                        return new ArbitrarySubjectsToDomainsMapper(context);
                    }
                default:
                    // Catches values outside the named members, which a cast from an integer can
                    // produce.
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
