/*
 * Declares three attributes that derive from AssignableControlAttribute, each taking a string and
 * one kind of parameter id and forwarding both to the base constructor with null as its third
 * argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.ZenleLin;

namespace ZenleLin.ViewModels
{
    class ToolbarHelper: AssignableControlAttribute
    {
        /// <summary>
        /// The constructor's parameter type decides which id kind this attribute accepts:
        /// DeviceParameterId here, GpiInputParameterId and GpiOutputParameterId in the other two.
        /// </summary>
        public ToolbarHelper(string handlerCount, DeviceParameterId generatorList)
            :
            base(handlerCount, generatorList, null)
        {

        }
    }

    class ResourceQueue:AssignableControlAttribute
    {
        public ResourceQueue(string handlerCount, GpiInputParameterId generatorList)
            :
            base(handlerCount, generatorList, null)
        {
        }
    }
    class BookmarkQueue : AssignableControlAttribute
    {
        public BookmarkQueue(string handlerCount, GpiOutputParameterId generatorList)
            :
            base(handlerCount, generatorList, null)
        {
        }
    }
}
