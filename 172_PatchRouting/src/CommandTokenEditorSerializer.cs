/*
 * Defines six integer constants with consecutive values from 0 through 5, each readable at compile
 * time under a fixed name.
 */
namespace PatchRouting {

    /// <summary>
    /// UI command tokens
    /// </summary>
    internal static class CommandTokenEditorSerializer {
        public const int parentUri = 0;
        public const int cancelAvailable = 1;
        public const int containerDisposed = 2;
        public const int sessionPosition = 3;
        public const int generatorInstance = 4;
        public const int valuesPosition = 5;
    }
}
