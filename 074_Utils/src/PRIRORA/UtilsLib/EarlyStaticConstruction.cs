using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base of the classes whose static state must be built at a known point of a program's start
    /// rather than on first use: <see cref="ConstructThem"/> runs the static constructor of every
    /// non-generic class derived from this one in the loaded assemblies.
    /// </summary>
    public abstract class EarlyStaticConstruction
    {
        public static void ConstructThem()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    bool derived;
                    try
                    {
                        derived = type.IsSubclassOf(typeof(EarlyStaticConstruction)) && !type.ContainsGenericParameters;
                    }
                    catch (TypeLoadException)
                    {
                        // A type whose base cannot be loaded here (e.g. a WPF view model under Mono)
                        // is not one of ours.
                        continue;
                    }
                    if (derived)
                    {
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    }
                }
            }
        }
    }
}
