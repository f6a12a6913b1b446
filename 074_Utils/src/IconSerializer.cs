/*
 * Finds each non-abstract type in the calling assembly that is IconSerializer or derives from it,
 * IconSerializer itself included. It builds each one through its public parameterless constructor
 * and discards the instance, so only constructor side effects remain.
 */
using System;
using System.Reflection;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class IconSerializer
    {
        public static void DisposeAspect()
        {
            try
            {
                var types = Assembly.GetCallingAssembly().GetTypes();
                foreach (var type in types)
                {
                    if (typeof(IconSerializer).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        var constructor = type.GetConstructor(Type.EmptyTypes);
                        // A matching type without a public parameterless constructor yields null
                        // here and is skipped.
                        constructor?.Invoke(null);
                    }
                }
            }
            catch (ReflectionTypeLoadException exception)
            {
                var loaderExceptions = exception.LoaderExceptions;
                var prefix = "RTLE exceptions: ";
                // Type load failures are rethrown as a plain exception whose message joins every
                // loader exception, without the original as inner exception.
                var message = loaderExceptions
                    .Aggregate(prefix, (current, loaderException) => current + (" " + loaderException));
                throw new Exception(message);
            }
        }
    }
}
