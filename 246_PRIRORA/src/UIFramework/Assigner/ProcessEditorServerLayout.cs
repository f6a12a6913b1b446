/*
 * Abstract Updater subclass that hands its VersionDataCache straight to the base constructor,
 * while reading VersionedComponentType always throws NotSupportedException.
 */
using PRIRORA.UIFramework.Assigner.Versioning;
using System;

namespace UIFramework.Assigner
{
    abstract class ProcessEditorServerLayout : Updater
    {
        protected ProcessEditorServerLayout(VersionDataCache item)
            : base(item)
        {
        }

        public override Type VersionedComponentType
        {
            get { throw new NotSupportedException(); }
        }
    }
}
