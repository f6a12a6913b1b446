/*
 * Maps enum names, ignoring case, to types. OptionsTableServerLayout reports TEnum as its
 * EnablePane type, and LoadPage parses a name into TEnum and then looks it up in the
 * subclass-supplied SearchPartition. AddinAttributeServerLayout's SearchPartition throws
 * NotSupportedException for any name that parses.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
    public abstract class OptionsTableServerLayout<TEnum> : FunctionInfoServerLayout where TEnum : struct
    {
        protected OptionsTableServerLayout() { }
        // Children may inherit this class to provide (key, value)
        protected internal abstract Dictionary<TEnum, Type> SearchPartition { get; }
        internal sealed override Type EnablePane
        {
            get
            {
                return typeof(TEnum);
            }
        }

        internal sealed override Type LoadPage(string name)
        {
            TEnum key;
            Type type;
            // A name that does not parse, or a key absent from the dictionary, returns null;
            // short-circuiting skips SearchPartition when parsing fails. Enum.TryParse also
            // accepts numeric strings such as "5".
            if (!Enum.TryParse(name, true, out key) || !SearchPartition.TryGetValue(key, out type))
            {
                return null;
            }
            return type;
        }
    }
    internal abstract class AddinAttributeServerLayout<TEnum> : OptionsTableServerLayout<TEnum>
        where TEnum : struct
    {
        // Constructs a new instance of this type.
        protected AddinAttributeServerLayout()
        {
        }
        // Children must provide (key, value)
        protected internal override System.Collections.Generic.Dictionary<TEnum, Type> SearchPartition
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
