/*
 * Subclasses AssignableControlAttribute with one constructor that passes its two arguments
 * straight to the base constructor.
 */
using System;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.UIFramework;

namespace BlacklightIIBridge.ViewModels {
    class PathSet : AssignableControlAttribute {
        /// <summary>
        /// This constructor always passes null as the base constructor's third argument.
        /// </summary>
        public PathSet(String outputCollection, DeviceParameterId childWrapper) : base(outputCollection, childWrapper, null) { }
    }
}
