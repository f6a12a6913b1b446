/*
 * Holds a name and value pair and offers SaveStore, a short one-line text form of the value.
 * Collections are joined by FileToken.ChangeCondition with a comma separator, and other values use
 * ToString. Any result spanning several lines is cut to its first line plus "...".
 */
using System.Collections;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public sealed class AssistantScope
    {
        #region Ctor
        public AssistantScope()
        {
        }
        #endregion Ctor

        #region Properties (2)
        public string Name
        {
            get { return nameInstance; }

            set
            {
                nameInstance = value;
            }
        }

        public object Value
        {
            get { return handlerHandle; }

            set
            {
                handlerHandle = value;
            }
        }
        #endregion Properties

        #region Internal Methods (1)
        /// <summary>
        /// A null Value yields null rather than text, so callers must handle null.
        /// </summary>
        internal object SaveStore => Value == null ? null : ClearComponent(ExitContext(Value));
        #endregion Internal Methods

        #region Private Methods (2)

        static string ExitContext(object nameInstance)
        {
            if (nameInstance is ICollection collection)
            {
                return FileToken.ChangeCondition(collection, false, false, ",");
            }

            return nameInstance.ToString();
        }
        private static object ClearComponent(string nameInstance)
        {
            var lines = nameInstance.Split('\n');
            // Example: "abc\r\ndef" splits into "abc\r" and "def"; TakeWhile stops at the carriage
            // return, giving "abc...". Single-line text is returned unchanged.
            return lines.Length <= 1 ? (object)nameInstance : new string(lines[0].TakeWhile(c => c != '\n' && c != '\r').ToArray()) + "...";
        }
        #endregion Private Methods

        #region Fields (2)
        private string nameInstance;

        private object handlerHandle;
        #endregion Fields
    }
}
