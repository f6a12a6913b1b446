/*
 * Builds MEF composition containers over every .dll and .exe in the executable's directory.
 * RemoveImage composes an AssistantToken of T into the container, which fills it with all exports
 * of T, and returns the same container.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class ToolboxEditor
    {
        public static CompositionContainer RemoveImage<T>(TraceSource trace = null)
        {
            return RemoveImage<T>(CloneDevice(trace), trace);
        }

        public static CompositionContainer RemoveImage<T>(this CompositionContainer container, TraceSource trace = null)
        {
            container.ComposeParts(new AssistantToken<T>());
            return container;
        }

        public static CompositionContainer CloneDevice(TraceSource trace = null)
        {
            var processPath = ProcessUtil.ExecutableDirectory;
            // Two TextFileTree catalogs, one per extension, each skipping files that fail to load;
            // the container gets no extra export providers.
            var catalog = new AggregateCatalog(new TextFileTree(processPath, "*.dll", trace), new TextFileTree(processPath, "*.exe", trace));
            return new CompositionContainer(catalog, new ExportProvider[] { });
        }
    }
}
