#region usings

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Helper class that provides facilities relating to MEF.
    /// </summary>
    public static class MefHelper
    {
        /// <summary>
        ///     Resolves imports on a new import collection, using the specified container.
        /// </summary>
        /// <param name="container"> The container to compose with, or null to create one. </param>
        public static CompositionContainer Compose(CompositionContainer container = null)
        {
            // Composes imports of EditorPaneSite.
            return Compose<EditorPaneSite>(container);
        }

        /// <summary>
        /// A new container is created when none is given; the imports object is composed and then
        /// discarded, so only the returned container holds the parts.
        /// </summary>
        public static CompositionContainer Compose<T>(CompositionContainer container = null)
        {
            if (container == null) container = CreateContainer();
            container.ComposeParts(new ImportCollection<T>());
            return container;
        }

        public static CompositionContainer CreateContainer()
        {
            // "." is the current working directory, which may differ from the program folder.
            var catalog = new AggregateCatalog(new SafeDirectoryCatalog(".", "*.dll"), new SafeDirectoryCatalog(".", "*.exe"));
            return new CompositionContainer(catalog);
        }
    }
}
