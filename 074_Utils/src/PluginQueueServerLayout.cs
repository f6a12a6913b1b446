/*
 * Builds a composition container over every .dll and .exe file in the executable's directory and
 * composes a FileCollectionServerLayout<T> from it, which fills its ImportMany list of T exports.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;


namespace PRIRORA.UtilsLib
{
  public static class PluginQueueServerLayout
  {
    public static CompositionContainer EnablePane<T>(TraceSource traceSource = null)
    {
      return EnablePane<T>(LoadPage(traceSource), traceSource);
    }


    public static CompositionContainer EnablePane<T>(this CompositionContainer container, TraceSource traceSource = null)
    {
      CompositionContainer target = container;
      target.ComposeParts(new FileCollectionServerLayout<T>());
      return container;
    }


    public static CompositionContainer LoadPage(TraceSource traceSource = null)
    {
      string directory = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
      // Two directory catalogs, one per file pattern, are merged so parts from either file type
      // are found.
      return new CompositionContainer(new AggregateCatalog(new StreamTypeServerLayout(directory, "*.dll", traceSource), new StreamTypeServerLayout(directory, "*.exe", traceSource)));
    }
  }
}
