namespace FrontPanel.Shared
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.GenericFunctionLib;


    /// <summary>
    /// Represents an ASSIGNER function for switching all paths following.
    /// </summary>
    internal class BookmarkLoaderRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// The initial value of this function.
        /// </summary>
        private static readonly BoolValueEventArgs boolValue = BoolValueEventArgs.True;

        /// <summary>
        /// The list of Legends for this function.
        /// </summary>
        private static readonly string[] legendList = new[] { "FwAc", "FollowActive" };

        /// <summary>
        /// The owner that is notified when the value of this function changes.
        /// </summary>
        private readonly TreeNodeDesignerRegistryTree _owner;


        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkLoaderRegistryTree" /> class.
        /// </summary>
        /// <param name="urlId">The id of the Network object where the function resides.</param>
        /// <param name="urlType">The device string id of the device where the Network object exists.</param>
        /// <param name="moduleNo">The module / engine number of this function.</param>
        /// <param name="channel">This function's channel number.</param>
        /// <param name="owner">The owner.</param>
        public BookmarkLoaderRegistryTree(string urlId, AssignerRegularity urlType, int moduleNo, int channel,
                                      TreeNodeDesignerRegistryTree owner)
            : base(boolValue)
        {
            // Starts True, so following is active by default. While it is False,
            // TreeNodeDesignerRegistryTree.InsertPane returns false for every pair. _owner is
            // assigned only after PrintFunction, and UpdateHardware dereferences it.
            this.PrintFunction(new ControlTypeRegistryTree(urlId, urlType, moduleNo, channel, legendList, this),
                        new ClientStreamRegistryTree(this), new ToolboxOptionsRegistryTree(this));

            this._owner = owner;
        }

        private void FreeMemory()
        {
        }
    
        /// <summary>
        /// Used to notify the owner of this function that its VALUE has been updated.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner reads this value again on every InsertPane call, so nothing is cached
            // here.
            this._owner.LoadControl();
        }
    }
}
