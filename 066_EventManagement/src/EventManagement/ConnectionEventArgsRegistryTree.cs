/*
 * Abstract base for assigner functions that hold an EventManager reference. It passes its settings
 * to AssignerFunction with no initial value, inputs and outputs on, and text units.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    public abstract class ConnectionEventArgsRegistryTree : AssignerFunction
    {
        #region Fields

        /// <summary>
        /// Shared with subclasses, which forward decoded inputs to this manager.
        /// </summary>
        protected readonly EventManager childWrapper;

        #endregion

        #region Constructors
        
        protected ConnectionEventArgsRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, DisplayAs displayAs, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, displayAs, null, InputValidity.On, OutputValidity.On, DisplayUnits.Text)
        {
            childWrapper = eventManager;
        }

        #endregion       
    }
}
