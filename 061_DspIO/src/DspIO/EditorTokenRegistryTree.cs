using System;
using PRIRORA.SolraLor;

namespace DspIO
{
    /// <summary>
    /// An Address of a route (unidirectional connection).
    /// </summary>
    public sealed class EditorTokenRegistryTree : IEquatable<EditorTokenRegistryTree>
    {
        private readonly MenuSerializerRegistryTree urlList;
        private readonly OutlineFactoryRegistryTree cancelInitialized;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="urlList">Output linked relevant to the interface hub.</param>
        /// <param name="cancelInitialized">Input linked relevant to the interface hub.</param>
        public EditorTokenRegistryTree(MenuSerializerRegistryTree urlList, OutlineFactoryRegistryTree cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }

        /// <summary>
        /// Output linked relevant to the interface hub.
        /// </summary>
        public MenuSerializerRegistryTree DetachBookmark
        {
            get { return urlList; }
        }

        /// <summary>
        /// input linked relevant to the interface hub.
        /// </summary>
        public OutlineFactoryRegistryTree JoinAspect
        {
            get { return cancelInitialized; }
        }

        #region Equality members
        /// <summary>
        /// Two addresses are equal when both the output and the input are equal, so one pair can
        /// serve as a dictionary key.
        /// </summary>
        public bool Equals(EditorTokenRegistryTree other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(urlList, other.urlList) && Equals(cancelInitialized, other.cancelInitialized);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is EditorTokenRegistryTree && Equals((EditorTokenRegistryTree)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null output or input hashes as zero, as Equals accepts nulls. For
                // example, with hashes 2 and 5 the result is (2*397)^5 = 794^5 = 799.
                return ((urlList != null ? urlList.GetHashCode() : 0) * 397) ^ (cancelInitialized != null ? cancelInitialized.GetHashCode() : 0);
            }
        }
        #endregion
    }
}
