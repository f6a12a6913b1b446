namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using PRIRORA.CmdInterp;

    /// <summary>
    /// Provides name-value tables of static properties
    /// suitable for displaying.
    /// </summary>
    public static class TemplateType
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets all the static properties in the type in name-value pairs.
        /// </summary>
        /// <param name="type">
        /// The type of the object whose static properties need obtaining.
        /// </param>
        /// <returns>
        /// Name-Value pairs containing the names and values of the static properties of the
        ///     <paramref name="type" />
        ///     .
        /// </returns>
        public static IEnumerable<DockingPaneEditor> LoadCommand(Type type)
        {
            // Only public static properties; indexed static properties would throw in
            // GetValue(null), and a getter that throws stops the enumeration.
            return from property in type.GetProperties(BindingFlags.Static | BindingFlags.Public)
                   select new DockingPaneEditor { Name = property.Name, Value = property.GetValue(null) };
        }

        /// <summary>
        /// Converts the name-value data to sensible output suitable for displaying.
        /// </summary>
        /// <param name="pairs">
        /// The datacollection to convert.
        /// </param>
        /// <returns>
        /// Returns a display string.
        /// </returns>
        public static string CleanEditor(IEnumerable<DockingPaneEditor> pairs)
        {
            // Two columns: the name, and the single-line value from PublishProject so each pair
            // fits one row.
            using (var table = new WindowType<DockingPaneEditor>(new MethodList<DockingPaneEditor>[] { new MethodList<DockingPaneEditor>(
                "name", (pair) => pair.Name), new MethodList<DockingPaneEditor>(
                "value", (DockingPaneEditor pair) => pair.PublishProject) }))
            {
                return table.ListView(pairs, false);
            }
        }

        #endregion
    }
}
