using System.Reflection;
using System.Linq;
using System;

namespace PRIRORA.UtilsLib
{
    public class ActivityEditorStubLoader
    {
        public ActivityEditorStubLoader() { }

        /// <summary>
        /// Creates every type in the calling assembly that derives from this class, including this
        /// class itself; abstract types and types without a public parameterless constructor are
        /// skipped.
        /// </summary>
        public static void InsertPane()
        {
            try
            {
                Type[] types = Assembly.GetCallingAssembly().GetTypes();

                foreach (var t in types)
                {
                    if (typeof(ActivityEditorStubLoader).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        ConstructorInfo constructor = t.GetConstructor(Type.EmptyTypes);
                        constructor?.Invoke(null);
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                var loaderExceptions = ex.LoaderExceptions;

                var aggregateString = "RTLE exceptions: ";
                // All loader exceptions are folded into one message so none of them is lost.
                var exceptionMessage = loaderExceptions.Aggregate(aggregateString, AppendException);

                throw new Exception(exceptionMessage);
            }
        }

        private static string AppendException(string text, Exception exception)
        {
            return text + " " + exception;
        }
    }
}
