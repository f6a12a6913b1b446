/*
 * Routing-session base whose session factory always throws NotSupportedException, so ShowDevice
 * fails unless a derived class overrides ReplaceToolbar again.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    internal abstract class DiskSet<TProjectManager> : MethodScope<TProjectManager>
        where TProjectManager : FormProviderAspectToken
    {
        protected DiskSet(TreeNodeSet e)
            : base(e)
        {
        }

        protected override TProjectManager ReplaceToolbar(SubjectStyle style)
        {
            throw new NotSupportedException();
        }
    }
}
