using System;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Allows marking a class with a particular storage namespace to be used, instead of the default.
    /// </summary>
    /// <example>
    ///     <code>
    ///     [Storage("NewStorageName")]
    ///     class Foo
    ///     {
    ///     }
    ///     </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class StorageAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="StorageAttribute" /> class.
        /// </summary>
        /// <param name="storage">
        ///     The storage namespace to use
        ///     <paramref name="storage" />.
        /// </param>
        public StorageAttribute(string storage)
        {
            Storage = storage;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the storage.
        /// </summary>
        /// <value>
        ///     The storage.
        /// </value>
        public string Storage { get; }

        /// <summary>
        ///     Checks the specified item to check for attribution.
        /// </summary>
        /// <param name="itemToCheckForAttribution">
        ///     The item to check for attribution.
        /// </param>
        /// <param name="defaultStorage">
        ///     The default storage.
        /// </param>
        /// <returns>
        ///     If the item didn't have exactly one <see cref="StorageAttribute" /> attribution,
        ///     it returns
        ///     <paramref name="defaultStorage" />,
        ///     otherwise returns the attribution's storage namespace.
        /// </returns>
        public static string Check(object itemToCheckForAttribution, string defaultStorage)
        {
            // Inherited attributes are included, so a subclass picks up the storage name declared
            // on its base class.
            var attributes = itemToCheckForAttribution.GetType().GetCustomAttributes(typeof(StorageAttribute), true);
            // Zero matches, and also more than one match, both fall back to the default storage.
            return 1 != attributes.Length ? defaultStorage : ((StorageAttribute)attributes[0]).Storage;
        }

        #endregion
    }
}
