namespace RecallableRouting
{
    using PRIRORA.SolraLor;
    using System.Collections.Generic;

    /// <summary>
    /// Similar to a Route Specifier, but specific to one channel.
    /// </summary>
    internal class MenuItemConverterConditionSet
    {
        #region Fields

        /// <summary>
        /// A list of source-destination pairs.
        /// </summary>
        private readonly List<PageTreeConditionSet> routeSpecifications;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemConverterConditionSet"/> class.
        /// </summary>
        public MenuItemConverterConditionSet()
        {
            this.routeSpecifications = new List<PageTreeConditionSet>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Put a source-destination pair in the route specs.
        /// </summary>
        /// <param name="source">
        /// The source address.
        /// </param>
        /// <param name="destination">
        /// The destination address.
        /// </param>
        /// <returns>
        /// This object, for piping.
        /// </returns>
        public MenuItemConverterConditionSet PublishAssistant(Address source, Address destination)
        {
            // Duplicate pairs are kept as given. The router's DeleteStore decides which one wins
            // for each destination.
            this.RouteSpecifications.Add(new PageTreeConditionSet(source, destination));

            // Returns this object so that calls can be chained.
            return this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of source-destination pairs.
        /// </summary>
        public List<PageTreeConditionSet> RouteSpecifications
        {
            get
            {
                return this.routeSpecifications;
            }
        }

        #endregion
    }
}
