#region Using

using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements an switch selecting the studio monitor for break proof
    /// </summary>
    internal class ComponentSite : BoolGenericFunction
    {
        private readonly InsertReturn _insertReturn;
        private readonly BitmapInfo _mainMonitorSection;

        /// <summary>
        /// Every InsertReturn value must have an entry here; a missing one makes the constructor's
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<InsertReturn, string[]> _legendFormats = new Dictionary<InsertReturn, string[]>
        {
            {InsertReturn.InsertA, new[] {"A", "Insert A"}},
            {InsertReturn.InsertB, new[] {"B", "Insert B"}},
            {InsertReturn.Alt, new[] {"Alt", "Alt Return"}}
        };

        public enum InsertReturn
        {
            [Description("A")] InsertA,
            [Description("B")] InsertB,
            [Description("Alt")] Alt
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentSite"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="assignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        /// <param name="insertReturn">The insert return.</param>
        public ComponentSite(string fullName, AssignerRegularity regularity, int assignerId, int componentId, BitmapInfo mainMonitorSection, InsertReturn insertReturn)
            : base(BoolValueEventArgs.False, false)
        {
            _mainMonitorSection = mainMonitorSection;
            _insertReturn = insertReturn;
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, assignerId, componentId, _legendFormats[insertReturn], this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Each insert return drives its own monitor call; any value outside the three listed
            // does nothing.
            switch (_insertReturn)
            {
                case InsertReturn.InsertA:
                    _mainMonitorSection.DisposeConnection();
                    break;
                case InsertReturn.InsertB:
                    _mainMonitorSection.JoinPane();
                    break;
                case InsertReturn.Alt:
                    _mainMonitorSection.SearchDeployment();
                    break;
            }
        }
    }
}
