/*
 * Defines an attribute whose constructor forwards a string and a device parameter id to
 * AssignableControlAttribute.
 */
using System;

using PRIRORA.BlacklightIIBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    internal class FormEditor : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always passed as null here.
        /// </summary>
        public FormEditor(String wrapperLength, DeviceParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable, null) { }
    }
    
}
