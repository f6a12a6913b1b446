namespace Routing.ViewModels
{
    using System.Collections.ObjectModel;

    internal abstract class ViewResolverRegistryTree : ToolboxConverterRegistryTree
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewResolverRegistryTree"/> class
        /// </summary>
        protected ViewResolverRegistryTree()
        {
        }

        #endregion

        /// <summary>
        /// Intentionally empty: classes derived from this one do nothing with the nested
        /// collections.
        /// </summary>
        internal override void DisposeTemplateAndTestStream(ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> urlList)
        {
        }
    }
}
