namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     A member of a Regular switch manager group .
    /// </summary>
    internal class MethodManagerMethodTree : AssignerFunction
    {
        /// <summary>
        ///     The function list list.
        /// </summary>
        private readonly HashSet<EffectFunctionGroup> functionGroupList =
            new HashSet<EffectFunctionGroup>();

        /// <summary>
        ///     Initialises a new instance of the RegularitySwitchManagerFunction class with the specified control name string,
        ///     switch manager and associated Regular function identifier.
        /// </summary>
        /// <param name="controlName">
        ///     The function class.
        /// </param>
        /// <param name="regularity">
        ///     The regularity.
        /// </param>
        /// <param name="regular">
        ///     The associated Regular function identifier.
        /// </param>
        /// <param name="index">
        ///     The index.
        /// </param>
        public MethodManagerMethodTree(string controlName, AssignerRegularity regularity, int regular, int index)
            : base(controlName, regularity, regular, index, DisplayAs.Integer, new IntValueEventArgs(-1), InputValidity.On, OutputValidity.On, DisplayUnits.Local, LedColourType.Colour, true)
        {
        }

        #region Methods

        /// <summary>
        ///     Connect a button function group to the switch manager.
        /// </summary>
        /// <param name="functionGroup">
        ///     The button function group.
        /// </param>
        internal void ConnectDockingPane(EffectFunctionGroup functionGroup)
        {
            // Registration can run alongside Input, which copies the set under this same lock; the
            // HashSet also means a group connected twice is rebuilt only once.
            lock (this.functionGroupList)
            {
                functionGroupList.Add(functionGroup);
            }
        }

        /// <summary>
        ///     Process input from the button.
        /// </summary>
        /// <param name="e">
        ///     The e.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Check event type valid for this function instance
            if (!(e is IntValueEventArgs intValueEventArgs))
            {
                // Any value that is not an integer is ignored without being logged.
                return;
            }

            // Traverse list of registered function groups and rebuild their templates
            var functionGroups = new List<EffectFunctionGroup>();
            lock (functionGroupList)
            {
                // Taking a snapshot under the lock lets RebuildTemplate run with the lock
                // released, so a group connecting during a rebuild neither blocks nor changes the
                // collection being iterated.
                functionGroups = functionGroupList.ToList();
            }

            foreach (var aw in functionGroups)
            {
                // Every registered group rebuilds from the same integer; the initial display value
                // of -1 is passed through unchanged if it ever comes in as input.
                aw.RebuildTemplate(intValueEventArgs.IntValue);
            }
        }

        #endregion
    }
}
