using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     静态<c>ComponentScopeExtend</c>类,为当前域提供多类型组合的扩展.
    /// </summary>
    public static class ResourceScope
    {
        /// <summary>
        /// Composes the parts of type <c>T</c> found in the program directory.
        /// </summary>
        /// <typeparam name="T">new type</typeparam>
        /// <param name="traceSource">Source to log parts composition.</param>
        /// <returns>
        /// The composition container for further configuration and composition
        /// </returns>
        public static CompositionContainer BatchBuildMenu<T>(TraceSource traceSource = null)
        {
            // Builds a new container from the program folder on every call, so parts are not
            // shared between calls.
            return OpenStub(traceSource).BatchBuildMenu<T>(traceSource);
        }

        /// <summary>
        ///     Builds the parts of <c>T</c>类型成员。
        ///     Helper method for fluent chaining.
        /// </summary>
        /// <typeparam name="T">The pare type that need to be organized</typeparam>
        /// <param name="container">The composition container instance.</param>
        /// <param name="traceSource">Source to log parts composition.</param>
        /// <returns>
        ///     Container for further configuration and composition
        /// </returns>
        public static CompositionContainer BatchBuildMenu<T>(this CompositionContainer container, TraceSource traceSource = null)
        {
            // Each call composes a new StreamScope whose ImportMany is filled from the container.
            // The scope is not returned, so only its ProcessDrive override can act on the imports.
            AttributedModelServices.ComposeParts(container, new StreamScope<T>());
            return container;
        }

        /// <summary>
        /// composes the parts of current directory.
        /// </summary>
        /// <returns>a instance of CompositionContainer.</returns>
        public static CompositionContainer OpenStub(TraceSource traceSource = null)
        {
            // Both catalogs scan the same folder, top level only. SolutionSet throws
            // InvalidOperationException if the folder cannot be listed.
            string info = ProcessUtil.ExecutableDirectory;

            //聚合dlls, exes.
            var catalog = new AggregateCatalog();
            // Files that fail to load are skipped and traced as warnings, so one bad file does not
            // stop composition.
            catalog.Catalogs.Add(new SolutionSet(info, "*.dll", traceSource));
            catalog.Catalogs.Add(new SolutionSet(info, "*.exe", traceSource));

            return new CompositionContainer(catalog);
        }
    }
}
