/*
 * Describes one table column as a header string plus a resolver that maps an element to the object
 * shown in its cell. The two OrderStore factories build that resolver: one picks a value out of
 * the element, the other treats the element itself as the value. In both, a null value yields
 * fallback, and any other value goes through format.
 */
using System;

namespace PRIRORA.CmdInterp
{
    public class PartitionStream<T>
    {
        public delegate object ResourceResolver(T element);

        private readonly string header;
        private readonly ResourceResolver resolver;

        /// <param name="header"></param>
        /// <param name="resolver"></param>
        public PartitionStream(string header, ResourceResolver resolver)
        {
            this.header = header;
            this.resolver = resolver;
        }

        public string JoinEmulator
        {
            get { return header; }
        }

        public ResourceResolver RegisterPath
        {
            get { return resolver; }
        }


        public static PartitionStream<T> OrderStore<TValue>(string header, Func<T, TValue> select,
            Func<TValue, object> format, object fallback = null) where TValue : class
        {
            return new PartitionStream<T>(header, (element) =>
            {
                var value = select(element);
                // When select returns null, format is skipped and fallback, which defaults to
                // null, is returned.
                return value == null ? fallback : format(value);
            });
        }

        public static PartitionStream<T> OrderStore<TValue>(string header, Func<TValue, object> format,
            object fallback = null) where TValue : class
        {
            return new PartitionStream<T>(header, (element) =>
            {
                // The "as" cast gives null when the element is not a TValue, so such elements get
                // fallback instead of reaching format.
                var value = (object) element as TValue;
                return value == null ? fallback : format(value);
            });
        }
    }
}
