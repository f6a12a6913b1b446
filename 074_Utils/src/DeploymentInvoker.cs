/*
 * Abstract base that rejects both ActivityProvider<T> RebuildDeployment members with
 * NotSupportedException; being explicit, they are reachable only through the interface.
 */
using System;

namespace PRIRORA.UtilsLib
{
    internal abstract class DeploymentInvoker<T> : ActivityProvider<T>
        where T: class
    {
        protected DeploymentInvoker() { }

        bool ActivityProvider<T>.RebuildDeployment(Action<T> metadata)
        {
            throw new NotSupportedException();
        }

        TProperty ActivityProvider<T>.RebuildDeployment<TProperty>(Func<T, TProperty> metadata)
            => throw new NotSupportedException();
    }
}
