using System;

namespace PRIRORA.CmdInterp
{

    /// <summary>
    /// Provide the elements for a table column: its caption and the content of each cell.
    /// </summary>
    public class PaneEditor<T>
    {
        private readonly string caption;
        private readonly TemplateDesigner factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.PaneEditor`1"/> class.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="factory">The content factory.</param>
        public PaneEditor(string caption, TemplateDesigner factory)
        {
            this.caption = caption;
            this.factory = factory;
        }

        /// <summary>
        /// The caption.
        /// </summary>
        /// <value>The caption.</value>
        public string UncheckSolution { get { return caption; } }

        /// <summary>
        /// The content factory.
        /// </summary>
        /// <value>The content factory.</value>
        public TemplateDesigner ListBuilder { get { return factory; } }

        /// <summary>
        /// Creates a new column instance.
        /// </summary>
        /// <returns>A column.</returns>
        /// <param name="caption">Caption text.</param>
        /// <param name="selector">Selects the data of an element.</param>
        /// <param name="creator">Creator method.</param>
        /// <param name="defaultValue">Content used when no data was selected.</param>
        public static PaneEditor<T> ChangeMemory<TData>(string caption, Func<T, TData> selector, Func<TData, object> creator, object defaultValue = null)
            where TData : class
        {
            // The selector runs first; when it returns null the default value is used and the
            // creator is never called. For a row whose selected data is null and default "-", the
            // cell shows "-".
            return new PaneEditor<T>(caption, el => CreateContent(el, selector, creator, defaultValue));
        }

        /// <summary>
        /// Factory method for creating columns.
        /// </summary>
        /// <returns>A column.</returns>
        /// <param name="caption">Caption text.</param>
        /// <param name="creator">Creator.</param>
        /// <param name="defaultValue">Content used when the element is not of the data type.</param>
        public static PaneEditor<T> ChangeMemory<TData>(string caption, Func<TData, object> creator, object defaultValue = null)
            where TData : class
        {
            // This form casts each element to the data type instead of selecting from it. Elements
            // of another type, and null elements, get the default value.
            return new PaneEditor<T>(caption, CreateFactory(creator, defaultValue));
        }

        /// <summary>
        /// Creates the content for the specified element from its selected data.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="element">Element.</param>
        /// <param name="selector">Selector.</param>
        /// <param name="creator">Creator.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <typeparam name="TData">The data type.</typeparam>
        private static object CreateContent<TData>(T element, Func<T, TData> selector, Func<TData, object> creator, object defaultValue)
            where TData : class
        {
            var data = selector(element);
            // A default value of null becomes an empty cell when the table turns the contents into
            // text.
            return data == null ? defaultValue : creator(data);
        }

        /// <summary>
        /// Creates a content factory from the specified creator and default value.
        /// </summary>
        /// <returns>The factory.</returns>
        /// <param name="creator">Creator.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <typeparam name="TData">The data type.</typeparam>
        private static TemplateDesigner CreateFactory<TData>(Func<TData, object> creator, object defaultValue)
            where TData : class
        {
            // The returned factory holds the creator and the default value, so every cell in the
            // column uses the same pair.
            return item1 =>
                       {
                           // The "as" cast never throws, so mixed element types can share one
                           // column.
                           var plugin = item1 as TData;
                           return plugin == null ? defaultValue : creator(plugin);
                       };
        }

        /// <summary>
        /// Create a content item of the column.
        /// </summary>
        /// <param name="element">A element from type T.</param>
        public delegate object TemplateDesigner(T element);
    }
}
