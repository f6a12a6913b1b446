/*
 * Binds a parent name to a GpiInputParameterId through the AssignableControlAttribute base.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    class EmulatorResolverBuilderType : AssignableControlAttribute
    {
        /// <summary>
        /// Its parameter type is the only difference from the DriveTableBuilderType and
        /// ConnectionAttributeBuilderType variants.
        /// </summary>
        public EmulatorResolverBuilderType(string parentName, GpiInputParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }
}
