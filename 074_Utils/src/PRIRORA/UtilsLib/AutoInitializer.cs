namespace PRIRORA.UtilsLib
{
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>A class that calls all parameterless constructors on all instances of 
    /// classes that inherits from AutoInitializer in the calling assembly.
    /// isn't meant to handle instances outside that scope, 
    /// since they may not be loaded into the AppDomain at that point and we don't want to poke around looking for 
    /// assemblies to load.</summary>
    public class AutoInitializer
    {
        /// <summary>
        /// Method to parse exceptions
        /// </summary>
        private static Func<string, Exception, string> exceptionAggregator;

        #region Static Methods
        /// <summary>Calls the parameterless constructors on other classes that inherits from AutoInitializer
        /// from within the calling assembly (the one you instantiate this class from)</summary>
        public static void InitializeAll()
        {
            try
            {
                // GetCallingAssembly refers to the method that called InitializeAll; types from
                // other assemblies are never initialized.
                var assembly = Assembly.GetCallingAssembly();

                var types = assembly.GetTypes();

                foreach (var type in types)
                {
                    // AutoInitializer itself matches this test, so it is also constructed;
                    // abstract types and types without a public parameterless constructor are
                    // skipped.
                    if (typeof(AutoInitializer).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        var info = type.GetConstructor(Type.EmptyTypes);

                        info?.Invoke(null);
                    }
                }
            }
            catch (ReflectionTypeLoadException rtle)
            {
                // Only type-load failures are reworded, joining every loader exception into one
                // message; other exceptions pass through unchanged.
                var exceptions = rtle.LoaderExceptions;

                string exceptionString = "RTLE exceptions: ";
                if (exceptionAggregator == null)
                {
                    exceptionAggregator = AppendException;
                }

                string s = exceptions.Aggregate(exceptionString, exceptionAggregator);

                throw new Exception(s);
            }
        }

        private static string AppendException(string text, Exception exception)
        {
            // The result is the concatenated string, for example "RTLE exceptions:  e1 e2".
            return text += " " + exception;
        }

        #endregion
    }
}
