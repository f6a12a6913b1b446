/*
 * Abstract base that implements IHandlesProgress but throws NotSupportedException for every
 * progress message. The method is not virtual, so subclasses can only hide it.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;


namespace UIFramework.Assigner
{
    internal abstract class ActionScopeBuilderType : IHandlesProgress
    {
        protected ActionScopeBuilderType()
        {
        }

        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            throw new System.NotSupportedException();
        }
    }
}
