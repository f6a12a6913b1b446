using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base of the classes whose static state must be built at a known point of a program's start
    /// rather than on first use: <see cref="ConstructThem"/> runs the static constructor of every
    /// non-generic class derived from this one in the program's assemblies: those loaded and those
    /// they reference, in turn (an assembly that nothing has used yet is not loaded when the start
    /// calls it).
    /// </summary>
    public abstract class EarlyStaticConstruction
    {
        public static void ConstructThem()
        {
            foreach (Assembly assembly in ProgramAssemblies())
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

        /// <summary>
        /// The loaded assemblies and, loaded here, the assemblies they reference; the references of
        /// the framework's (global assembly cache) assemblies are not followed.
        /// </summary>
        private static IEnumerable<Assembly> ProgramAssemblies()
        {
            var seen = new HashSet<string>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (pending.Count > 0)
            {
                Assembly assembly = pending.Dequeue();
                if (!seen.Add(assembly.FullName))
                {
                    continue;
                }
                yield return assembly;
                if (assembly.GlobalAssemblyCache || assembly.IsDynamic)
                {
                    continue;
                }
                foreach (AssemblyName name in assembly.GetReferencedAssemblies())
                {
                    if (seen.Contains(name.FullName))
                    {
                        continue;
                    }
                    try
                    {
                        pending.Enqueue(Assembly.Load(name));
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                    {
                        // A reference that this machine does not hold (e.g. WPF under Mono) is no
                        // assembly of the program's here.
                    }
                }
            }
        }
    }
}
