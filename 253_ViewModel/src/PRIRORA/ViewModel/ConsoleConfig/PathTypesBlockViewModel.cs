/*
 * Groups the path collections that belong to one processing type. AddPathTypesByProcessingType
 * rebuilds PathTypesCollection from a dictionary of collections keyed by path type name. It keeps
 * only the entries whose path type's processing type name equals ProcessingTypeName.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class PathTypesBlockViewModel : UIFramework.ViewModel
    {
        #region Private Variables

        private ProcessingTypeName _processingTypeName;
        private ObservableCollection<PathCollectionViewModel> _pathTypesCollection;

        #endregion

        #region Public Properties

        public ProcessingTypeName ProcessingTypeName
        {
            get { return _processingTypeName; }
            private set { _processingTypeName = value; }
        }

        public ObservableCollection<PathCollectionViewModel> PathTypesCollection
        {
            get { return _pathTypesCollection; }
            private set { _pathTypesCollection = value; }
        }

        #endregion

        #region Constructors

        public PathTypesBlockViewModel(ProcessingTypeName processingTypeName)
        {
            ProcessingTypeName = processingTypeName;
            PathTypesCollection = new ObservableCollection<PathCollectionViewModel>();
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Clearing first makes repeated calls replace the contents rather than append to them. For
        /// example, given three entries of which two match, the collection ends with those two, in
        /// the dictionary's enumeration order. The keys themselves are not used.
        /// </summary>
        public void AddPathTypesByProcessingType(Dictionary<PathTypeName, PathCollectionViewModel> backingPathCollections)
        {
            PathTypesCollection.Clear();

            foreach (var list in from backingPathCollection in backingPathCollections
                                 where Found(backingPathCollection)
                                 select backingPathCollection)
            {
                PathTypesCollection.Add(list.Value);
            }
        }

        /// <summary>
        /// The match test reads Value.PathsType.PathProcessingType.Name, so every entry passed in
        /// needs each of those set.
        /// </summary>
        private bool Found(KeyValuePair<PathTypeName, PathCollectionViewModel> pathCollectionViewModelsByType)
        {
            return pathCollectionViewModelsByType.Value.PathsType.PathProcessingType.Name == ProcessingTypeName;
        }

        #endregion
    }
}
