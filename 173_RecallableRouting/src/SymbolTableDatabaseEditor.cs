namespace RecallableRouting
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Map from version to Translator.
    /// </summary>
    internal static class SymbolTableDatabaseEditor
    {
        /// <summary>
        /// The Version dictionary.
        /// </summary>
        private static readonly Dictionary<Version, ControlResolverDatabaseEditor> translators;

        // initialize on start up.
        /// <summary>
        /// Initializes static members of the <see cref="SymbolTableDatabaseEditor"/> class. 
        /// </summary>
        static SymbolTableDatabaseEditor()
        {
            // The translator is keyed by CurrentVersion; a file version must equal it in all four
            // parts to be found.
            translators = new Dictionary<Version, ControlResolverDatabaseEditor>();
            // add each new Translator.
            translators.Add(ServerEventArgsDatabaseEditor.CurrentVersion, new ControlResolverDatabaseEditor());
        }

        /// <summary>
        /// Get the Translator from CSV version.
        /// </summary>
        /// <param name="version">The File version.</param>
        /// <returns>The relevant Translator for this file; null if no Translator exists for the file.</returns>
        internal static ControlResolverDatabaseEditor ExtractControl(Version version)
        {
            // An unknown version returns null rather than throwing, so callers must check the
            // result.
            return translators.TryGetValue(version, out var value)
                ? value
                : null;
        }
    }
}
