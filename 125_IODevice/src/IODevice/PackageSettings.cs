/*
 * Aspect types that map a string to a Type. PackageSettings parses the string as a TMetadataField
 * enum value, ignoring case, and looks that value up in DetachMenu; its LoadMenuItem returns the
 * enum type itself. ActivatorStream and AspectCollection implement their abstract members by
 * throwing NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
    public abstract class AspectAttribute
    {
        /// <summary>
        /// The internal constructor limits direct subclasses to this assembly and its friend
        /// assemblies.
        /// </summary>
        internal AspectAttribute()
        { }

        #region Properties

        internal abstract Type LoadMenuItem { get; }
        #endregion

        internal abstract Type RebuildNode(string value);
    }

    internal abstract class ActivatorStream : AspectAttribute
    {
        protected ActivatorStream()
        { }

        internal override Type LoadMenuItem { get { throw new NotSupportedException(); } }

        internal override Type RebuildNode(string value) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Handles attributes that store extension metadata as a single enum value
    /// </summary>
    /// <typeparam name="TMetadataField">Metadata field (enum)</typeparam>
    public abstract class PackageSettings<TMetadataField> : AspectAttribute
        where TMetadataField : struct
    {
        protected internal abstract Dictionary<TMetadataField, Type> DetachMenu { get; }

        internal sealed override Type LoadMenuItem { get { return typeof(TMetadataField); } }

        internal sealed override Type RebuildNode(string value)
        {
            TMetadataField result;
            Type t;
            // Returns null both for text that does not parse as the enum and for a parsed value
            // with no DetachMenu entry. Enum.TryParse also accepts numeric text, so "2" parses to
            // the member with value 2.
            if (!Enum.TryParse(value, true, out result) || !DetachMenu.TryGetValue(result, out t))
                return null;
            return t;
        }
    }

    internal abstract class AspectCollection<TMetadataField> : PackageSettings<TMetadataField>
        where TMetadataField : struct
    {
        protected internal override Dictionary<TMetadataField, Type> DetachMenu
        {
            get { throw new NotSupportedException(); }
        }
    }
}
