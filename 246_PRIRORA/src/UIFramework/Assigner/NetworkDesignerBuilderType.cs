/*
 * Abstract Updater that passes its version data cache to the base constructor. Any read of
 * VersionedComponentType throws NotSupportedException unless a subclass overrides it again.
 */
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    internal abstract class NetworkDesignerBuilderType : Updater
    {
        protected NetworkDesignerBuilderType(VersionDataCache versionDataCache)
            : base(versionDataCache)
        {
        }

        public override System.Type VersionedComponentType
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
