/*
 * Narrows the assignable-control attribute to a caption ID and one starting device parameter
 * address.
 */
using NetworkTypes;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    class ActionContext : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always passed as null here.
        /// </summary>
        public ActionContext(
            string captionID,
            DeviceParameterId firstAddress)
            : base(
                  captionID,
                  firstAddress,
                  null)

        {
        }
    }
}
