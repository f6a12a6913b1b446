namespace PRIRORA.CmdInterp
{
    using System;

    /// <summary>
    /// A class for finding the relevant argument defined processing clone for the arguments provided
    /// </summary>
    public class ClientEditor<T>
    {
        /// <summary>
        /// Defines the runscope method designed to be executed with input arguments
        /// </summary>
        /// <param name="element">An element of the enumerable</param>
        /// <returns>At least an empty parameter array, but should contain method execution parameter sets</returns>
        public delegate object TreeNodeType(T element);

        /// <summary>
        /// Represents the name of the command
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Represents a handler to use on execution
        /// </summary>
        private readonly TreeNodeType handler;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientEditor{T}"/> class
        /// </summary>
        /// <param name="name">The name used to find CLI commands</param>
        /// <param name="handler">The callback for the correct default method execution</param>
        public ClientEditor(string name, TreeNodeType handler)
        {
            this.name = name;
            this.handler = handler;
        }

        /// <summary>
        /// Gets the name of the command that must be provided to execute the handler
        /// </summary>
        public string CloneServer
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the handler function providing the array of arguments to execute
        /// </summary>
        public TreeNodeType ProcessToolbar
        {
            get
            {
                return this.handler;
            }
        }

        /// <summary>
        /// Generates a new instance of the <see cref="ClientEditor{T}"/> type
        /// </summary>
        /// <typeparam name="TValue">The type that will be searched for within input arguments</typeparam>
        /// <param name="name">The name of the type, which will be used from the prompt for identification</param>
        /// <param name="selector">Selects the value of the searched type from an element</param>
        /// <param name="handler">Converts the selected value into the output value</param>
        /// <param name="defaultValue">The value to return if no parameters are found to match the type</param>
        /// <returns>An instance of the <see cref="ClientEditor{T}"/> class based on the provided parameter</returns>
        public static ClientEditor<T> ViewTeltanex<TValue>(string name, Func<T, TValue> selector, Func<TValue, object> handler, object defaultValue = null)
                                                                where TValue : class
        {
            // The handler only runs when the selected value is a non-null TValue; a null or
            // differently typed value gives defaultValue.
            return new ClientEditor<T>(name, element =>
            {
                if (selector(element) is TValue value)
                {
                    return handler(value);
                }
                else
                {
                    return defaultValue;
                }
            });
        }

        /// <summary>
        /// Generates a new instance of the <see cref="ClientEditor{T}"/> type
        /// </summary>
        /// <typeparam name="TValue">The type that will be searched for within input arguments</typeparam>
        /// <param name="name">The name of the type, which will be used from the prompt for identification</param>
        /// <param name="handler">Converts the matching element into the output value</param>
        /// <param name="defaultValue">The value to return if no parameters are found to match the type</param>
        /// <returns>An instance of the <see cref="ClientEditor{T}"/> class based on the provided parameter</returns>
        public static ClientEditor<T> ViewTeltanex<TValue>(string name, Func<TValue, object> handler, object defaultValue = null)
                                                                where TValue : class
        {
            // Here the element itself is tested, so elements of other types in a mixed list show
            // defaultValue in this column.
            return new ClientEditor<T>(name, element => element is TValue value ? handler(value) : defaultValue);
        }
    }
}
