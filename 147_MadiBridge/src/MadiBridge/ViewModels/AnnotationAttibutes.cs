using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    /// <summary>
    /// This class represents a Toolbox Stack Group Assignable ControlG
    /// </summary>
    internal class ToolboxStackGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// The parameter type limits this marker to DeviceParameterId values; the base always gets
        /// null as its third argument.
        /// </summary>
        public ToolboxStackGroupAttribute(string handlerCount, DeviceParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    /// <summary>
    /// This class represents a TreeNodeInfo Group Assignable Control
    /// </summary>
    internal class TreeNodeInfoGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Same as above, but only GpiInputParameterId values are accepted.
        /// </summary>
        public TreeNodeInfoGroupAttribute(string handlerCount, GpiInputParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    /// <summary>
    /// This class represents a Plugin Group Assignable Control
    /// </summary>
    internal class PluginGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Same again, restricted to GpiOutputParameterId values.
        /// </summary>
        public PluginGroupAttribute(string handlerCount, GpiOutputParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }
}
