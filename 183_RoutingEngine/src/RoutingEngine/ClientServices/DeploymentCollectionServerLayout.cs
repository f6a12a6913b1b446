/*
 * Extension on SubjectStyle that picks the AssemblyAttributeServerLayout for a routing request and
 * hands it the given context; only single-subject and subject-collection styles yield a layout,
 * and every other value throws.
 */
using System;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    internal static class DeploymentCollectionServerLayout
    {
        public static AssemblyAttributeServerLayout EnablePane(
            this SubjectStyle style,
            PaneListServerLayout context)
        {
            switch (style)
            {
                case SubjectStyle.Unspecified:
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.SingleSubject:
                    return new ToolboxQueueServerLayout(context);
                case SubjectStyle.SubjectCollection:
                    return new DomainContextServerLayout(context);
                case SubjectStyle.SelectorCommand:
                    throw new NotSupportedException(SubjectStyle.SelectorCommand + " style is not supported");
                // Reached by enum values cast from integers outside the declared members.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
