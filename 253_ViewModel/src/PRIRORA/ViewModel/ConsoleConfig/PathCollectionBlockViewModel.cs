namespace PRIRORA.ViewModel.ConsoleConfig
{
    using static PRIRORA.ViewModel.ConsoleConfig.ConsoleConfigurationUtils;
    using PRIRORA.UIFramework;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a viewmodel of a pathcollection block.
    /// </summary>
    public class PathCollectionBlockViewModel : ViewModel
    {
        /// <summary>
        /// Stores the referenced path type names.
        /// </summary>
        private readonly PathTypeName[] pathTypeNames;

        /// <summary>
        /// Stores the referenced paginatingviewmodel.
        /// </summary>
        private readonly FormatsPagingViewModel formatsPaging;

        /// <summary>
        /// Stores the name of the pathcollections block.
        /// </summary>
        private PathCollectionsBlockName name;
        
        /// <summary>
        /// Stores the collection holding all path collection viewmodels.
        /// </summary>
        private RangeEnabledObservableCollection<PathCollectionViewModel> pathTypesCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathCollectionBlockViewModel"/> class.
        /// </summary>
        /// <param name="formats">The paginating viewmodel having information about read and planned formats.</param>
        /// <param name="name">The name of the pathcollection block.</param>
        /// <param name="pathTypenames">The path type names.</param>
        public PathCollectionBlockViewModel(FormatsPagingViewModel formats, PathCollectionsBlockName name, PathTypeName[] pathTypenames)
        {
            this.Name = name;
            // The array is kept by reference, not copied, so changes made by the caller to its
            // elements show through PathTypeNames.
            this.pathTypeNames = pathTypenames;
            this.formatsPaging = formats;
            // The collection instance is created once here and never reassigned outside this
            // class, so bindings to PathTypesCollection stay attached; later updates go through
            // ClearAndAddRange on this same instance.
            this.PathTypesCollection = new RangeEnabledObservableCollection<PathCollectionViewModel>();
        }

        /// <summary>
        /// Gets the path type names.
        /// </summary>
        public PathTypeName[] PathTypeNames
        {
            get
            {
                return this.pathTypeNames;
            }
        }

        /// <summary>
        /// Gets the paginatingviewmodel.
        /// </summary>
        public FormatsPagingViewModel FormatsPaging
        {
            get
            {
                return this.formatsPaging;
            }
        }

        /// <summary>
        /// Gets the name of the pathcollection block.
        /// </summary>
        public PathCollectionsBlockName Name
        {
            get
            {
                return this.name;
            }

            // The name is fixed at construction; only the constructor assigns it.
            private set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets the collection holding path collection viewmodels.
        /// </summary>
        public RangeEnabledObservableCollection<PathCollectionViewModel> PathTypesCollection
        {
            get
            {
                return this.pathTypesCollection;
            }

            // Private so the instance from the constructor is the only one bound to views.
            private set
            {
                this.pathTypesCollection = value;
            }
        }

        /// <summary>
        /// Adds the given pathcollections to the viewmodels collection.
        /// </summary>
        /// <param name="collections">The path collections to be added.</param>
        public void AddPathCollections(IEnumerable<PathCollectionViewModel> collections)
        {
            // Despite the name, this replaces rather than appends: existing entries are cleared
            // first, so passing an empty sequence leaves the block with no collections.
            this.PathTypesCollection.ClearAndAddRange(collections);
        }

        /// <summary>
        /// Resets the paths lists of the collections.
        /// </summary>
        public void RefreshCollectionsPathLists()
        {
            // Only the collections currently held are reset; collections dropped by an earlier
            // AddPathCollections call are left untouched.
            foreach (var collection in this.PathTypesCollection)
            {
                collection.ResetPathsList();
            }
        }
    }
}
