/*
 * Instantiates every type in the calling assembly that is ViewSite or derives from it, through its
 * public parameterless constructor, and discards each instance, so only constructor side effects
 * matter. Type-load failures are rethrown with all loader messages joined.
 */
using System;
using System.Reflection;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ViewSite
    {
        public static void RemoveImage()
        {
            Assembly assembly = Assembly.GetCallingAssembly();

            try
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (typeof(ViewSite).IsAssignableFrom(type))
                    {
                        type.GetConstructor(System.Type.EmptyTypes).Invoke(null);
                    }
                }
            }
            catch (ReflectionTypeLoadException typeLoadException)
            {
                throw new Exception(
                    typeLoadException.LoaderExceptions.Aggregate("RTLE exceptions: ", (current, ex) => current + " " + ex));
            }
        }
    }
}
