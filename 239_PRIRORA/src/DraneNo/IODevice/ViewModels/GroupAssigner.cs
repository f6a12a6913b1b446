/*
 * Declares three sealed attributes derived from AssignableControlAttribute, each forwarding a
 * string and a parameter id to the base constructor. They differ only in the parameter id type
 * their constructor takes: FanParameterId, PsuParameterId or TemperatureSensorParameterId.
 */
namespace DraneNo.IODevice.ViewModels
{
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.DraneNo.JalveVik;

    internal sealed class LineGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go to the base constructor unchanged; this class adds no state of its
        /// own.
        /// </summary>
        public LineGroupAttribute(string handlerCount, FanParameterId generatorList)
            : base(handlerCount, generatorList)
        {
        }
    }

    internal sealed class StreamInvokerGroupAttribute : AssignableControlAttribute
    {
        public StreamInvokerGroupAttribute(string handlerCount, PsuParameterId generatorList)
            : base(handlerCount, generatorList)
        {
        }
    }

    internal sealed class PluginInvokerGroupAttribute : AssignableControlAttribute
    {
        public PluginInvokerGroupAttribute(string handlerCount, TemperatureSensorParameterId generatorList)
            : base(handlerCount, generatorList)
        {
        }
    }
}
