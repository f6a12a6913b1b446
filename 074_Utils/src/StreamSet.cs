/*
 * Creates one instance of each concrete StreamSet subtype in the calling assembly through its
 * public parameterless constructor, so those constructors run. Types without such a constructor
 * are skipped.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
  public class StreamSet
  {
    public static void ProcessVector()
    {
      try
      {
        foreach (Type t in Assembly.GetCallingAssembly().GetTypes())
        {
          if (typeof(StreamSet).IsAssignableFrom(t) && !t.IsAbstract)
          {
            t.GetConstructor(Type.EmptyTypes)?.Invoke(null);
          }
        }
      }
      catch (ReflectionTypeLoadException r)
      {
        // Type-load failures are rethrown as one exception whose message lists every loader
        // exception.
        throw new Exception(r.LoaderExceptions.Aggregate("RTLE exceptions: ", (currentCategory, generatorHeader) =>
          (currentCategory += " " + generatorHeader)));
      }
    }
  }
}
