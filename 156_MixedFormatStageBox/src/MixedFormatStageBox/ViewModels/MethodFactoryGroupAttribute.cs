/*
 * An AssignableControlAttribute whose second argument must be an AnalogueOutputParameterId; the
 * constructor only forwards its arguments to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class MethodFactoryGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Adds no behaviour beyond forwarding to the base constructor.
        /// </summary>
        public MethodFactoryGroupAttribute(string handlerCount, AnalogueOutputParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
