/*
 * Binds a parent name to a GpiOutputParameterId through the AssignableControlAttribute base.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    class ConnectionAttributeBuilderType : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go to the base constructor unchanged, and this class keeps no state of
        /// its own.
        /// </summary>
        public ConnectionAttributeBuilderType(string parentName, GpiOutputParameterId lastSyncObject) : base(parentName, 
            lastSyncObject)
        {
        }
    }
}
