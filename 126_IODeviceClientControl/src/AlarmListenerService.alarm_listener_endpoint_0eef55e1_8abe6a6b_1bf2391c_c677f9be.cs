/*
 * Pairs a classification-style value with a handler-style value and supplies a handler base that
 * accepts everything. The abstract class plugs into ClassificationsHandler and approves every
 * classification it is given. The generic class is an immutable two-value holder whose equality,
 * hashing and text form depend only on its two stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace IODevice.ClientControl
{
    #region Restricted types

    #region UTILITY CLASS
    /// <summary>
    /// Base for handlers that accept every classification, leaving derived classes only their
    /// constructors and other members to add.
    /// </summary>
    abstract class ActivatorServiceMethodTree : PRIRORA.IODevice.ClientControl.ClassificationsHandler
    {
        #region HIERARCHY METHODS
        protected ActivatorServiceMethodTree() : base() { }
        #endregion
        #region PUBLIC METHODS
        /// <summary>
        /// Returns true for any classification and index without reading either argument.
        /// </summary>
        public override bool HandleClassificationAtIndex(PRIRORA.NetworkTypes.IODevice.Classification classification, int index) => true;
        #endregion
    }
    #endregion
    internal sealed class ProjectDesignerMethodTree<TSingletons, TUniform>
    {
        #region FIELDS

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly TSingletons outputCollection;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly TUniform childWrapper;
        #endregion

        #region HIERARCHY METHODS
        [System.Diagnostics.DebuggerHidden]
        public ProjectDesignerMethodTree(TSingletons outputCollection, TUniform childWrapper)
        {
            this.outputCollection = outputCollection;
            this.childWrapper = childWrapper;
        }
        #endregion

        #region PUBLIC PROPERTIES
        public TSingletons classification => outputCollection;
        public TUniform handler => childWrapper;
        #endregion

        #region UTILITY METHODS
        /// <summary>
        /// Matches only the same closed generic type; each field uses its default comparer, so a
        /// null field equals only a null field.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ProjectDesignerMethodTree<TSingletons, TUniform> d && System.Collections.Generic.EqualityComparer<TSingletons>.Default.Equals(outputCollection, d.outputCollection) && System.Collections.Generic.EqualityComparer<TUniform>.Default.Equals(childWrapper, d.childWrapper);
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked(-1509531970 * -1521134295 + System.Collections.Generic.EqualityComparer<TSingletons>.Default.GetHashCode(outputCollection)) * -1521134295) + System.Collections.Generic.EqualityComparer<TUniform>.Default.GetHashCode(childWrapper);
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ classification = {0}, handler = {1} }}", outputCollection?.ToString(), childWrapper?.ToString());
        #endregion

    }

    #endregion
}
