#region

using System;
using System.Linq;
using System.Reflection;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Any class deriving from this will get initialized along with the defining assembly, if you run <see
    ///      cref="AutoInitializer.InitializeAll()" />.
    ///     <example>
    ///         For example, in a client app, when the app's first form \ dialog loads, you want to init the
    ///         framework, and your own code.
    ///         Init classes derive from <see cref="AutoInitializer" />. They will get auto discovered and
    ///         initiailized.
    ///         You could expose such a class yourself, and it will get inited automatically too.
    ///     </example>
    ///     <example>
    ///         NOTE: you should not call this from within the constructors of statics classes, in a library, since
    ///         that could cause deadlocks. So make sure you call it from a method that is called by a client.
    ///     </example>
    ///     <remarks>
    ///         Every non-abstract type in the calling assembly that derives from this class is created
    ///         through its public parameterless constructor; a type without one is skipped.
    ///     </remarks>
    /// </summary>
    public class AutoInitializer
    {
        #region Methods

        /// <summary>
        /// Scans only the assembly that called this method; GetCallingAssembly can be wrong if this
        /// call is inlined. Every type assignable to AutoInitializer is included, AutoInitializer
        /// itself too.
        /// </summary>
        public static void InitializeAll()
        {
            Type[] types;


            try

            {
                types = Assembly.GetCallingAssembly().GetTypes();

                foreach (Type type in types)
                {
                    if (!typeof (AutoInitializer).IsAssignableFrom(type) || type.IsAbstract) continue;
                    // A type without a public parameterless constructor yields null here and is
                    // skipped.
                    ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                    if (constructor != null) constructor.Invoke(null);
                }
            }

            catch (ReflectionTypeLoadException e)
            {
                // Joins all loader exceptions into one message, because the outer exception alone
                // does not say which types failed.
                string message =
                    e.LoaderExceptions.Aggregate("RTLE exceptions: ",
                                                 (text, loaderException) =>
                                                 text = text + " " + loaderException);
                throw new Exception(message);
            }
        }

        #endregion
    }
}
