using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Extensions methods for CompositionContainer.
    /// Includes methods to create managed instances of a type.
    /// </summary>
    public static class ImageOptions
    {
        /// <summary>
        /// Creates a CompositionContainer including the parts needed
        /// to create managed instances of a type.
        /// </summary>
        /// <typeparam name="T">The type to return managed instances of.</typeparam>
        /// <returns>A CompositionContainer including the
        /// parts needed to create managed instances of the specified type.</returns>
        public static CompositionContainer DisposeMenu<T>(TraceSource key = null)
        {
            // Each call builds a new container over the executable folder, and the caller owns and
            // disposes it.
            return DisposeMenu<T>(PublishDirectory(key), key);
        }

        /// <summary>
        /// Composes parts used to create managed instances of a type
        /// within a CompositionContainer.
        /// </summary>
        /// <typeparam name="T">The type to return managed instances of.</typeparam>
        /// <param name="container">The CompositionContainer to compose parts into.</param>
        /// <returns>A CompositionContainer including the parts needed
        /// to create managed instances of the specified type.</returns>
        public static CompositionContainer DisposeMenu<T>(this CompositionContainer container, TraceSource traceSource = null)
        {
            // ComposeParts fills the ImportMany field of the new ViewDictionary from the
            // container's catalogs. That triggers its OnImportsSatisfied hook.
            container.ComposeParts(new ViewDictionary<T>());
            return container;
        }

        /// <summary>
        /// Gets a new CompositionContainer that includes all exported parts
        /// within the executable and assemblies in the folder of the executable.
        /// </summary>
        /// <returns>A CompositionContainer with all exported parts within the
        /// assemblies in the executable folder.</returns>
        public static CompositionContainer PublishDirectory(TraceSource key = null)
        {
            // Both .dll and .exe files are scanned, so exports in the executable itself are also
            // found.
            string path = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
            return new CompositionContainer(
                new AggregateCatalog(
                    new RegistryHelper(path, "*.dll", key),
                    new RegistryHelper(path, "*.exe", key)));
        }
    }
}
