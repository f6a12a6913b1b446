/*
 * Holds an immutable generic pair with value-based equality, hashing and text form, plus an
 * abstract classification handler whose per-index hook accepts every classification. Both fields
 * are set once by the constructor and exposed read-only, and equality and hashing compare each
 * component with its type's default comparer.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;

namespace IODevice.ClientControl
{
    #region ToolboxSerializerActivityService classes

    sealed class ToolboxSerializerActivityService<T, U>
    {
        readonly T categoryHeader;
        readonly U containerInstance;
        internal ToolboxSerializerActivityService(T categoryHeader, U containerInstance)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
        }
        public T classification { get { return this.categoryHeader; } }
        public U handler { get { return this.containerInstance; } }

        public override bool Equals(object value)
        {
            // The as-cast yields null for null or any other type, so those compare unequal.
            var other = value as ToolboxSerializerActivityService<T, U>;
            return other != null
                && EqualityComparer<T>.Default.Equals(this.categoryHeader, other.categoryHeader)
                && EqualityComparer<U>.Default.Equals(this.containerInstance, other.containerInstance);
        }

        public override int GetHashCode()
        {
            int hash = unchecked(-1509531970 * -1521134295);
            // Adding each component's hash and then multiplying makes the result depend on
            // component order.
            hash = unchecked((hash + EqualityComparer<T>.Default.GetHashCode(this.categoryHeader)) * -1521134295);
            return unchecked(hash + EqualityComparer<U>.Default.GetHashCode(this.containerInstance));
        }

        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ classification = {0}, handler = {1} }}",
                this.categoryHeader == null ? null : this.categoryHeader.ToString(),
                this.containerInstance == null ? null : this.containerInstance.ToString());
        }
    }

    #endregion

    #region ClassificationsService

    abstract class ClassificationsService : ClassificationsHandler
    {
        protected ClassificationsService()
        { }

        #region Overrides of ClassificationsHandler

        public override bool HandleClassificationAtIndex(Classification classification, int index)
        {
            // Returning true accepts every classification at every index unless a derived class
            // overrides this.
            return true;
        }

        #endregion
    }
    #endregion
}
