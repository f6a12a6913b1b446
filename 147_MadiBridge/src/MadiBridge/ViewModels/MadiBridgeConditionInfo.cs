/*
 * Three attribute classes derive from AssignableControlAttribute and pass a string and a parameter
 * id unchanged to its constructor; they differ only in the id type accepted: DeviceParameterId,
 * GpiInputParameterId or GpiOutputParameterId.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    class StubTypeConditionInfo : AssignableControlAttribute
    {
        /// <summary>
        /// The typed parameter lets the compiler reject an id of the wrong kind for this attribute.
        /// </summary>
        public StubTypeConditionInfo(string activeManager, DeviceParameterId wrapperSet)
            : base(activeManager, wrapperSet) 
        {}
    }

    class NodeListConditionInfo : AssignableControlAttribute
    {
        public NodeListConditionInfo(string activeManager, GpiInputParameterId wrapperSet)
            : base(activeManager, wrapperSet) 
        {}
    }

    class ComponentTokenConditionInfo : AssignableControlAttribute
    {
        public ComponentTokenConditionInfo(string activeManager, GpiOutputParameterId wrapperSet)
            : base(activeManager, wrapperSet) 
        {}
    }
}
