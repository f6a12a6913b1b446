namespace FrontPanel.Shared
{
    using PRIRORA.NetworkTypes;

    using PRIRORA.GenericFunctionLib;


    /// <summary>
    /// Represents an ASSIGNER function that switches whether or not one switch should follow another (when the other switches)
    /// </summary>
    internal class VectorOptionsRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// The initial value of this function.
        /// </summary>
        private static readonly BoolValueEventArgs boolValue = BoolValueEventArgs.False;

        /// <summary>
        /// The list of Legends for this function.
        /// </summary>
        private static readonly string[] legendList = new[] { "Flw", "Follow" };

        /// <summary>
        /// The owner that is notified when the value of this function changes.
        /// </summary>
        private readonly TreeNodeDesignerRegistryTree _owner;


        /// <summary>
        /// Initializes a new instance of the <see cref="VectorOptionsRegistryTree" /> class.
        /// </summary>
        /// <param name="urlId">The id of the Network object where the function resides.</param>
        /// <param name="urlType">The device string id of the device where the Network object exists.</param>
        /// <param name="moduleNo">The module / engine number of this function.</param>
        /// <param name="channel">This function's channel number.</param>
        /// <param name="owner">The owner.</param>
        public VectorOptionsRegistryTree(string urlId, AssignerRegularity urlType, int moduleNo, int channel,
                                  TreeNodeDesignerRegistryTree owner)
            : base(boolValue)
        {
            // Starts False, so a new pair does not follow until it is switched on. _owner is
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
            // The owner reads this value on every InsertPane lookup, so it only needs to be told.
            this._owner.LoadControl();
        }
    }
}
