namespace AudioEngine
{
    using System.Collections.Generic;

    //Description: stores a watch
    public abstract class ViewSerializer : ActionContext, AspectOptions
    {
        private List<Package> namesPosition;

        /// <summary>
        /// Provides the subsidiary address constructor
        /// </summary>
        protected ViewSerializer(ContextDictionary childHandler, int sessionPosition, Package idInstance)
            : base(childHandler, sessionPosition)
        {
            // Initialise watchList
            namesPosition = new List<Package>();
            // This overload always starts with exactly one watch.
            namesPosition.Add(idInstance);
        }

        /// <summary>
        /// Provides the address constructor
        /// </summary>
        public ViewSerializer(ContextDictionary childHandler, int sessionPosition, List<Package> idInstance)
            : base(childHandler, sessionPosition)
        {
            // Copied so later changes to the caller's list do not change this operator's watches.
            namesPosition = new List<Package>(idInstance); // copy
        }

        //Description: gets this addin's watches
        public System.Collections.Generic.IList<Package> DisableAddin
        {
            // Read-only view so callers cannot add or remove watches; it still reflects the
            // internal list.
            get { return namesPosition.AsReadOnly(); }
        }

    }
}
