/*
 * Abstract generic base whose DisconnectDirectory override always throws NotSupportedException, so
 * that call fails for every derived type that does not override it again.
 */
using System;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    internal abstract class DriveListServerLayout<TScope> : ConnectionDictionaryServerLayout<TScope>
      where TScope : ActionScopeServerLayout
    {
        protected DriveListServerLayout()
        {
        }

        protected override TScope DisconnectDirectory(SubjectStyle style)
        {
            throw new NotSupportedException();
        }
    }
}
