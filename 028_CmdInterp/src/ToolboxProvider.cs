/*
 * A named table column that pairs a header with a function producing a display object for each
 * element.
 */
namespace PRIRORA.CmdInterp
{
    public class ToolboxProvider<T>
    {
        private readonly string name;

        private readonly FormList getter;

        public ToolboxProvider(string name, FormList getter)
        {
            this.name = name;
            this.getter = getter;
        }

        public string SortClient => name;

        public FormList QuoteControl => getter;

        public delegate object FormList(T element);

        /// <summary>
        /// The built getter applies selector, returns defaultValue when that yields null, and
        /// otherwise passes the value to formatter; a null default makes StoreList show an empty
        /// cell.
        /// </summary>
        public static ToolboxProvider<T> JoinPage<TValue>(string name, System.Func<T, TValue> selector, System.Func<TValue, object> formatter, object defaultValue = null)
            where TValue : class
        {
            return new ToolboxProvider<T>(name, delegate (T c) { TValue a1 = selector(c); return a1 == null ? defaultValue : formatter(a1); });
        }
    }
}
