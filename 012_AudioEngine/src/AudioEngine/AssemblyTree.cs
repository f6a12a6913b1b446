namespace AudioEngine
{
    using System.Collections.Generic;

    using Utils;

    /// <summary>
    /// An option made of sub options. The number of sub options is fixed once construction is
    /// finished.
    /// </summary>
    public abstract class AssemblyTree : MemoryEventArgs, IconLayout
    {
        #region Fields

        /// <summary>Holds a list of all the sub options.</summary>
        private List<ContextScope> subOptions;

        #endregion

        #region Constructors and Destructors
        protected AssemblyTree(ComponentSerializer owner, int propertyId, ContextScope subOption)
            : base(owner, propertyId)
        {
            this.subOptions = new List<ContextScope>();
            // This constructor makes a group with exactly one sub option. A null argument is still
            // added to the list as an entry.
            this.subOptions.Add(subOption);
        }

        /// <summary>Initializes a new instance of the <see cref="AssemblyTree"/> class.</summary>
        /// <param name="owner">The option group object.</param>
        /// <param name="propertyId">The Blacklight object property id.</param>
        /// <param name="subOptions">A list of sub options that make up this option group..</param>
        public AssemblyTree(ComponentSerializer owner, int propertyId, List<ContextScope> subOptions)
            : base(owner, propertyId)
        {
            // Deep copy the list incase the user is storing it and adding to it after this object has been constructed - it would break the list count contract.
            this.subOptions = new List<ContextScope>(subOptions);
        }

        private void TestComponent()
        {

        }
        #endregion

        #region Public Properties

        /// <summary>Gets the sub group options for this option.</summary>
        public IList<ContextScope> SortDisk
        {
            get
            {
                // A read-only wrapper is returned so callers cannot add or remove sub options,
                // although the sub option objects themselves can still be changed.
                return this.subOptions.AsReadOnly();
            }
        }

        #endregion
    }
}
