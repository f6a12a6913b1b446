using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib {
    public class AssistantEditor {
        public AssistantEditor() {
        }

        /// <summary>
        /// Creates one instance of each type in the calling assembly that derives from
        /// AssistantEditor, including the base class itself; abstract types and types without a
        /// public parameterless constructor are skipped.
        /// </summary>
        public static void LoadCommand() {
            try {
                foreach(Type type in Assembly.GetCallingAssembly().GetTypes()) {
                    if(typeof(AssistantEditor).IsAssignableFrom(type) && !type.IsAbstract) {
                        ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                        if(constructor != null) {
                            constructor.Invoke(null);
                        }
                    }
                }
            }
            catch(ReflectionTypeLoadException e) {
                // Joins the loader exceptions into a single message, since the outer exception
                // does not show them.
                throw new Exception(e.LoaderExceptions.Aggregate("RTLE exceptions: ", (message, loaderException) => message += (" " + loaderException)));
            }
        }
    }
}
