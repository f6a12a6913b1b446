/*
 * An attribute that marks an assignable control with a category header and a FanParameterId.
 */
using System;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class NodeProviderActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Passes both arguments to the base unchanged, with null as the base's third argument.
        /// </summary>
        public NodeProviderActivityService(String categoryHeader, FanParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
