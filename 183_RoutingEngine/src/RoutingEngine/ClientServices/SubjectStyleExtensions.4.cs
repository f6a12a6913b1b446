/*
 * Chooses the subjects-to-domains mapper for a subject style and hands the same session context to
 * whichever mapper it creates.
 */
using System;

using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
    internal static class SubjectStyleExtensions
    {
        public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext context)
        {
            switch (style)
            {
                // Unspecified is rejected with a message, and any value outside the known styles
                // throws out of range, so a mapper comes back only for the three concrete styles.
                case SubjectStyle.Unspecified: throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.SingleAddress: return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.RangeOfAddresses: return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.ArbitraryAddresses: return new ArbitrarySubjectsToDomainsMapper(context);
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
