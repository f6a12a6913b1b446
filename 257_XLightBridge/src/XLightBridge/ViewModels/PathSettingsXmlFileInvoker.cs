/*
 * Defines an attribute type deriving from AssignableControlAttribute, whose only addition is a
 * single constructor.
 */
using PRIRORA.XLightBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace XLightBridge.ViewModels
{
    /// <summary>
    /// XMLフィアル指定用(XLightBridge内の XMLの保存先に使用されてます)
    /// </summary>
    internal class PathSettingsXmlFileInvoker : AssignableControlAttribute
    {
        /// <summary>
        /// Passes handlerCount and generatorList unchanged to the base constructor, always with
        /// null as its third argument.
        /// </summary>
        public PathSettingsXmlFileInvoker(string handlerCount, DeviceParameterId generatorList)
            : base(handlerCount, generatorList, null)
        { }
    }
}
