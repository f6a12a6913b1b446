/*
 * Abstract updater base that passes the version cache to Updater and throws NotSupportedException
 * whenever VersionedComponentType is read.
 */
using System;

using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    internal abstract class ControlEventArgsDatabaseEditor : Updater
    {
        protected ControlEventArgsDatabaseEditor(VersionDataCache outputCacheDraft) : base(outputCacheDraft) { }

        public override Type VersionedComponentType
        {
            get { throw new NotSupportedException(); }
        }
    }
}
