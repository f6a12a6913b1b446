/*
 * Maps a routing SubjectStyle to a subject-to-domain mapper, as an extension method called when a
 * session context is built. Each of the three concrete styles returns its own mapper over the
 * given context; None and unknown values throw.
 */
namespace RoutingEngine.ClientServices
{
    using PRIRORA.Routing.Remote;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Extension methods related to subject to domain mapping.
    /// </summary>
    internal static class LineLayoutActivityQueue
    {
        /// <summary>
        /// Publishes the deployment.
        /// </summary>
        /// <param name="subjectStyle">The style.</param>
        /// <param name="context">The context.</param>
        /// <returns>The mapper.</returns>
        public static SubjectsToDomainsMapper PublishDeployment(this SubjectStyle subjectStyle, ISessionContext context)
        {
            // The context is checked before the style is examined, so a null context is reported
            // even for SubjectStyle.None.
            PriroraAssert.Assert(context != null, "context is null");

            switch (subjectStyle)
            {
                case SubjectStyle.None:
                    // None has no mapper, so no session context can be built until the client
                    // names a style.
                    throw new System.InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.Addressed:
                    return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.AddressedRange:
                    return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.Automatic:
                    return new IconEditorActivityQueue(context);
                default:
                    // Catches values outside the four named members, for example an integer cast
                    // to SubjectStyle.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
