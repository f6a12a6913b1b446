/*
 * Constructs every concrete AutoInitializer subclass found in the calling assembly through its
 * parameterless constructor and discards the instances; a type-load failure becomes one exception
 * that lists all loader errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
  public class AutoInitializer
  {
    /// <summary>
    /// Creating each instance is the initialization; abstract AutoInitializer types and those
    /// without a public parameterless constructor are skipped.
    /// </summary>
    public static void InitializeAll()
    {
      try
      {
        // GetCallingAssembly refers to the assembly of the code that called InitializeAll, so each
        // assembly with initializers has to call it itself.
        Type[] types = Assembly.GetCallingAssembly().GetTypes();
        foreach (Type type in types)
        {
          if (typeof (AutoInitializer).IsAssignableFrom(type) && !type.IsAbstract)
          {
            ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
              constructor.Invoke((object[]) null);
          }
        }
      }
      catch (ReflectionTypeLoadException ex)
      {
        Exception[] loaderExceptions = ex.LoaderExceptions;
        string seed = "RTLE exceptions: ";
        string message = ((IEnumerable<Exception>) loaderExceptions).Aggregate<Exception, string>(seed, (text, loaderException) => text + " " + (object) loaderException);
        throw new Exception(message);
      }
    }
  }
}
