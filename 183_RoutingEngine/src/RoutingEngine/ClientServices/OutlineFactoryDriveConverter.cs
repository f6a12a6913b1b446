/*
 * Extension method that picks a subjects-to-domains mapper from a SubjectStyle and hands it the
 * session context. A new mapper is built on every call. Undefined is rejected with
 * InvalidOperationException, and a value outside the listed cases raises
 * ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal static class OutlineFactoryDriveConverter
    {
        public static SubjectsToDomainsMapper OrderResource(this SubjectStyle style, ISessionContext context)
        {
            // The context is checked here, before any mapper receives it.
            PriroraAssert.Assert(context != null, "context is null");
            switch (style)
            {
                case SubjectStyle.Undefined:
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.SingleSubject:
                    return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.SingleRange:
                    return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.AutoRoute:
                    return new MenuItemCollectionDriveConverter(context);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
