using System;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// The internal constructor keeps subclasses within this assembly.
    /// </summary>
    public abstract class ConfigTypeRegistryTree
    {
        internal ConfigTypeRegistryTree()
        {
        }

        /// <summary>
        /// Return null if this type can't present the given string for whatever reason.
        /// </summary>
        internal abstract Type JoinAspect(string urlList);
        internal abstract Type DetachBookmark { get; }
    }

    /// <summary>
    /// Both members throw NotSupportedException.
    /// </summary>
    abstract class ViewSerializerRegistryTree : ConfigTypeRegistryTree
    {
        internal override Type DetachBookmark
        {
            get { throw new NotSupportedException(); }
        }
        internal override Type JoinAspect(string urlList)
        {
            throw new NotSupportedException();
        }
    }
}
