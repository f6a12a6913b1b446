using System;

namespace PRIRORA.CmdInterp
{
    /// <summary> Type class that defines the arguments that a class or method can accept</summary>
    /// Used in conjunction with ArgProvider so that you can verify that user arguments are valid.

    public class MethodList<TArg>
    {
        /// <summary> The delegate that defines the validate switch function</summary>
        public delegate object DatabaseQueue(TArg element);

        #region Private Members

        /// <summary>
        /// Header text of this switch's column in the table.
        /// </summary>
        private readonly string switchBinary;
        private readonly DatabaseQueue validateSwitch;

        #endregion

        #region Constructor

        /// <summary> Constructor to create an instance of the MethodList class</summary>
        /// <param name="switchBinary">Defines the structure of the unix-like switches, e.g. x -n n -m "jkjkllw" -g</param>
        /// <param name="validateSwitch">The delegate used to validate the switch</param>
        public MethodList(string switchBinary, DatabaseQueue validateSwitch)
        {
            this.switchBinary = switchBinary;
            this.validateSwitch = validateSwitch;
        }

        #endregion

        #region (Methods to) Determine if ArgType is valid

        /// <summary>Gets the required binary definition</summary>
        /// <example>
        /// If the class instance is created with var type = new MethodList("ggr", ...)
        /// then 'required = ggr'
        /// </example>
        public string PublishProject => switchBinary;

        /// <summary>Gets the delegate that is used to determine whether a switch is valid or not</summary>
        public DatabaseQueue ListView => validateSwitch;

        #endregion

        #region (Helper) Methods to Create MethodList Attributes

        /// <summary>Method to create an instance of the MethodList class</summary>
        /// <typeparam name="T">The type of the class carrying the method with the switches functionality</typeparam>
        /// <param name="switchBinary">Defines the structure of the unix-like switches, e.g. x -n n -m "jkjkllw" -g</param>
        /// <param name="typeFromObject">A lamda to convert the object passed to validate the switch to the object type containing the switch method</param>
        /// <param name="switchMethod">A lamda to non-statically call the switch method</param>
        /// <param name="default">What to return if the object can't be validated</param>
        public static MethodList<TArg> CleanFunction<T>(string switchBinary,
            Func<TArg, T> typeFromObject, Func<T, object> switchMethod, object @default = null)
            where T : class
        {
            return new MethodList<TArg>(switchBinary, element =>
            {
                var item = typeFromObject(element);
                // A null conversion result means the element is not handled, so the default is
                // returned and switchMethod is not called.
                return item == null ? @default : switchMethod(item);
            });
        }

        /// <summary>Method to create an instance of the MethodList class</summary>
        /// <typeparam name="T">The type of the subroutine carrying the command with the switches functionality</typeparam>
        /// <param name="switchBinary">Defines the structure of the unix-like switches, e.g. x -n n -m "jkjkllw" -g</param>
        /// <param name="switchMethod">A lamda to non-statically call the switch command</param>
        /// <param name="default">What to return if the object can't be validated</param>
        public static MethodList<TArg> CleanFunction<T>(string switchBinary, Func<T, object> switchMethod,
            object @default = null) where T : class
        {
            // The cast through object is needed because TArg and T are unrelated type parameters;
            // a null element fails the is test and gets the default.
            return new MethodList<TArg>(switchBinary, element => element is T ? switchMethod((T)(object)element) : @default);
        }

        #endregion
    }
}
