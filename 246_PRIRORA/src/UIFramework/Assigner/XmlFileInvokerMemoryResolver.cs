/*
 * Abstract Updater that passes its cache to the base constructor. Reading VersionedComponentType
 * always throws NotSupportedException.
 */
using System;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    internal abstract class XmlFileInvokerMemoryResolver : Updater
    {
        protected XmlFileInvokerMemoryResolver(VersionDataCache controlKeywords)
            : base(controlKeywords) {
        }

        public override Type VersionedComponentType {
            get { throw new NotSupportedException(); }
        }
    }
}
