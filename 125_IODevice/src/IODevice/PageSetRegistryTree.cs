using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{

    /// <summary>
    /// This type essentially has two functions. It retains the name/type mapping for enumeration type 'TEnum' and
    /// it provides a case insensitive string-to-type mapping. If the mapping of a value via JoinAspect to a type is
    /// null, that means the value is not supported.
    /// </summary>
    public abstract class PageSetRegistryTree<TEnum> : ConfigTypeRegistryTree where TEnum : struct
    {
        protected PageSetRegistryTree()
        {
        }

        internal sealed override Type DetachBookmark
        {
            get
            {
                return typeof(TEnum);
            }
        }
        /// <summary>
        /// Case-insensitive: "left" and "LEFT" parse the same. A name that does not parse, or a
        /// value without a mapping, returns null.
        /// </summary>
        internal sealed override Type JoinAspect(string text)
        {
            TEnum val;

            Type type;
            // Enum.TryParse also accepts numeric strings, so "1" maps if the value 1 is a key.
            if (!Enum.TryParse(text, true, out val)  || !TestStream.TryGetValue(val, out type))
                return null;

            return type;
        }


        protected internal abstract Dictionary<TEnum, Type> TestStream { get; }
    }
}
