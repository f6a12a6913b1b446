/*
 * Creates one instance of every concrete type in the calling assembly that derives from
 * AutoInstantiated, using each type's public parameterless constructor, and drops the instances at
 * once. AutoInstantiated itself is included when it is in that assembly. If the assembly's types
 * cannot be loaded, the loader errors are joined into one message and thrown again as a plain
 * Exception.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Linq;
    using System.Reflection;

    public class AutoInstantiated
    {
        /// <summary>
        /// Delegate for Aggregate, made on first use and then reused.
        /// </summary>
        private static Func<string, Exception, string> appendException;
        public static void InstantiateAll()
        {
            try
            {
                // GetTypes throws before the loop runs, so a single bad type means no instance is
                // created.
                Type[] types = Assembly.GetCallingAssembly().GetTypes();
                Type[] array = types;
                foreach (Type type in array)
                {
                    if (typeof(AutoInstantiated).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        // GetConstructor returns null when no public parameterless constructor
                        // exists, and the type is then skipped.
                        ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                        // A constructor that throws is not caught here.
                        constructor?.Invoke(null);
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                var loaderExceptions = ex.LoaderExceptions;
                const string aggregateSeed = "RTLE exceptions: ";
                if (appendException == null)
                {
                    appendException = AppendException;
                }

                // Two loader errors give the seed, then " " and the first error, then " " and the
                // second.
                string text = loaderExceptions.Aggregate(aggregateSeed, appendException);
                throw new Exception(text);
            }
        }

        private static string AppendException(string text, Exception exception)
        {
            return text = text + " " + exception;
        }
    }
}
