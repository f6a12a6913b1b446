using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Indexes the imported <see cref="FileTokenServerLayout"/>s and <see cref="FunctionInfoServerLayout"/>s by type
    /// and assigns the matching factories to <see cref="ProjectTokenServerLayout"/>s.
    /// </summary>
    [Export]
    internal sealed class GroupConverterServerLayout
    {
        #region Fields

        private readonly Dictionary<System.Type, FileTokenServerLayout> factories;
        private readonly Dictionary<System.Type, FunctionInfoServerLayout> functions;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs the converter from the imported factories and function infos.
        /// </summary>
        [ImportingConstructor]
        public GroupConverterServerLayout([ImportMany] IEnumerable<FileTokenServerLayout> factories,
            [ImportMany] IEnumerable<FunctionInfoServerLayout> functions)
        {
            // ToDictionary throws if two imported factories share a runtime type, so each concrete
            // factory type may be exported only once; composition then fails here.
            this.factories = factories.ToDictionary(GetFactoryType, SelectFactory);

            // Keyed by the type each function info declares through EnablePane; two infos for the
            // same key type make this constructor throw.
            this.functions = functions.ToDictionary(GetFunctionType, SelectFunction);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the factory of a specific type.
        /// </summary>
        /// <param name="factoryType">
        /// The type of the factory.
        /// </param>
        /// <returns>
        /// The <see cref="FileTokenServerLayout"/> instance of the type,
        /// or <see langword="null"/> if no such factory was imported.
        /// </returns>
        public FileTokenServerLayout DisconnectAspect(System.Type factoryType)
        {
            FileTokenServerLayout factory;

            // An unknown factory type is not an error; callers get null and must handle it.
            if (!this.factories.TryGetValue(factoryType, out factory))
            {
                return null;
            }

            return factory;
        }

        /// <summary>
        /// Sets the <see cref="ProjectTokenServerLayout.Factory"/> of every entry in a dictionary whose key
        /// is mapped to a factory type by the function info of the key type.
        /// </summary>
        /// <param name="tokens">
        /// The dictionary whose values should have their <see cref="ProjectTokenServerLayout.Factory"/>s assigned.
        /// </param>
        /// <typeparam name="TKey">
        /// The key type of the dictionary.
        /// </typeparam>
        public void QuoteReference<TKey>(Dictionary<TKey, ProjectTokenServerLayout> tokens)
        {
            FunctionInfoServerLayout function;

            // Key types with no imported function info leave every entry's Factory untouched.
            if (!functions.TryGetValue(typeof (TKey), out function))
            {
                return;
            }

            foreach (var pair in tokens)
            {
                // The key is matched by its string form, so for an enumeration value the name, not
                // the number, selects the factory type.
                var factoryType = function.LoadPage(pair.Key.ToString());

                // A null type keeps the Factory already set on the entry, so attribute-declared
                // factories survive unless overridden.
                if (factoryType != null)
                {
                    // This overwrites the entry's factory, and can set it to null when the mapped
                    // type was never imported.
                    pair.Value.Factory = DisconnectAspect(factoryType);
                }
            }
        }

        #endregion

        #region Private Methods

        private static System.Type GetFactoryType(FileTokenServerLayout factory)
        {
            return factory.GetType();
        }

        private static FileTokenServerLayout SelectFactory(FileTokenServerLayout factory)
        {
            return factory;
        }

        private static System.Type GetFunctionType(FunctionInfoServerLayout function)
        {
            return function.EnablePane;
        }

        private static FunctionInfoServerLayout SelectFunction(FunctionInfoServerLayout function)
        {
            return function;
        }

        #endregion
    }
}
