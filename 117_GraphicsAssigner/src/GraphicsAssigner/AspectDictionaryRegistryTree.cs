namespace GraphicsAssigner
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using global::GenericFunction;

    /// <summary>
    /// The source generic assigner.
    /// </summary>
    public class AspectDictionaryRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AspectDictionaryRegistryTree"/> class.
        /// </summary>
        /// <param name="menuName">
        ///     The menu name.
        /// </param>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular.
        /// </param>
        /// <param name="router">
        /// The router.
        /// </param>
        /// <param name="systemCommandKey">
        /// The system command key.
        /// </param>
        /// <param name="isRandom">
        /// The is random.
        /// </param>
        public AspectDictionaryRegistryTree(string menuName, AssignerRegularity regularity, int regular, int router, string[] systemCommandKey, bool isRandom)
            : base(new BoolValueEventArgs(isRandom))
        {
            // The three child trees each receive this instance, so they are built here in the
            // constructor body rather than in the base initializer, where this cannot be passed.
            base.PrintFunction(
                new ControlTypeRegistryTree(menuName, regularity, regular, router, systemCommandKey, this), 
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.StandardBasic), 
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// Convenience overload for a single system command key; note regular and regularity swap
        /// places relative to the main constructor.
        /// </summary>
        public AspectDictionaryRegistryTree(string menuName, int regular, AssignerRegularity regularity, int router, string systemCommandKey, bool isRandom)
            : this(menuName, regularity, regular, router, new[] { systemCommandKey }, isRandom)
        {
        }

        /// <summary>
        /// Left empty on purpose: this tree pushes nothing to hardware itself.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
