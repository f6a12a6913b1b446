using PRIRORA.NetworkTypes;
using AssignerGroups;
using System;
using System.Linq;

namespace GraphicsAssigner
{
    /// <summary>
    /// Partition event arguments server layout.
    /// </summary>
    public class PartitionEventArgsServerLayout : PartitionEventArgs
    {
        /// <summary>
        /// Marks a regular or index to be taken from the paged location.
        /// </summary>
        public const int handlerDisposed = -1;

        /// <summary>
        /// Marks an index to be taken from the paged location,
        /// with the paged regularity prefixed to the name.
        /// </summary>
        public const int lastUri = -2;

        /// <summary>
        /// Unset location index.
        /// </summary>
        public const int nextLock = -1;

        /// <summary>
        /// Unset regularity.
        /// </summary>
        public const AssignerRegularity line = default(AssignerRegularity);
        
        /// <summary>
        /// Function used while no location is paged.
        /// </summary>
        private static readonly NetworkFunctionId noFunction = new NetworkFunctionId
            ("No Function", AssignerRegularity.NoFunction, 0, 0,
             AssignerFunctionLocation.GlobalFavorite);
        
        /// <summary>
        /// The connection helper.
        /// </summary>
        private readonly ConnectionHelper connectionHelper;
        
        /// <summary>
        /// The paged regularity.
        /// </summary>
        private AssignerRegularity pagedRegularity;
        
        /// <summary>
        /// The paged regular.
        /// </summary>
        private int pagedRegular = handlerDisposed;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="GraphicsAssigner.PartitionEventArgsServerLayout"/> class.
        /// </summary>
        /// <param name="name">Group id.</param>
        /// <param name="connectionHelperValue">Connection helper.</param>
        public PartitionEventArgsServerLayout(FunctionGroupId name,
                                            ConnectionHelper connectionHelperValue) 
            : base (name)
        {
            this.connectionHelper = connectionHelperValue;
            // The group registers with its helper during construction, before any location is
            // paged, so early lookups resolve to the "No Function" entry.
            this.connectionHelper.SortControl(this);
        }
                
        #region PartitionEventArgs interface

        /// <summary>
        /// Resolves a function against the paged location.
        /// </summary>
        /// <returns>The resolved function.</returns>
        /// <param name="andFunction">Function ID.</param>
        protected override NetworkFunctionId 
            DisposeOutline(NetworkFunctionId andFunction)
        {
            // A function with its regularity, regular and index all set is returned unchanged. The
            // value -1 means "take it from the paged location"; an index of -2 also puts the paged
            // regularity in front of the name.
            if (andFunction.Regularity != line &&
                andFunction.Regular != handlerDisposed &&
                andFunction.Index != handlerDisposed &&
                andFunction.Index != lastUri)
            {
                return andFunction;
            }
            else
            {
                // Until a location is paged, every placeholder function resolves to the shared "No
                // Function" entry.
                if (this.pagedRegularity == line)
                {
                    return noFunction;
                }
                else
                {
                    AssignerRegularity regularity = 
                        andFunction.Regularity == line ? 
                            this.pagedRegularity : andFunction.Regularity;
                    // A regular left as a placeholder takes the paged regular.
                    int regular = andFunction.Regular == handlerDisposed ?
                                this.pagedRegular : andFunction.Regular;
                    int index = andFunction.Index;
                    string name = andFunction.Name;

                    // Adjust the name and location of the slot
                    // to make it useful for the operation
                    if (andFunction.Index == handlerDisposed ||
                        andFunction.Index == lastUri)
                    {
                        // A placeholder index also takes the paged regular, not a separate paged
                        // index.
                        index = this.pagedRegular;
                        if (andFunction.Index == lastUri)
                        {
                            // For example, a paged regularity of Bank and the name "Mute" give
                            // "BankMute".
                            name = this.pagedRegularity.ToString() + name;
                        }
                    }
                    
                    return new NetworkFunctionId (name, regularity, 
                                                 regular, index,
                                                 andFunction.Location);
                }
            }
        }

        #endregion

        /// <summary>
        /// Specifies the location of the group.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        internal void DeleteEmulator(AssignerRegularity type, int value)
        {
            // Both paged fields and the re-registration change together under the shared lock, so
            // a lookup never sees a regularity from one location paired with a regular from
            // another.
            lock (GroupSite.handlerDisposed)
            {
                this.pagedRegularity = type;
                this.pagedRegular = value;
                base.RegisterQueue();
            }
        }

        /// <summary>
        /// Register view.
        /// </summary>
        protected override void RegisterView()
        {
            base.RegisterView();
            Console.WriteLine("Paging Function: {0}",
                              this.connectionHelper.LoadPath());
            Console.WriteLine("Current Paged Bus: {0} {1}", 
                              pagedRegularity, pagedRegular);
        }
    }
}
