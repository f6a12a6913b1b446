/*
 * Declares an attribute whose only constructor passes an output ID and a device parameter ID,
 * boxed to object, on to the base attribute.
 */
using NetworkTypes;
using System;
using TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    class BookmarkCollectionDialogEditor : AssignableControlAttribute
    {

        /// <summary>
        /// The body is empty, so the base constructor holds all setup and always receives null as
        /// its third argument.
        /// </summary>
        public BookmarkCollectionDialogEditor(String outputID, DeviceParameterId firstLog) :
            base(outputID, (object)firstLog, null)
        {

        }
    }
}
