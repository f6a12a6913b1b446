/*
 * An attribute that marks an assignable control with a category header and a PsuParameterId.
 */
using System;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// The constructor passes both of its arguments to the base unchanged, with null as the base's
    /// third argument.
    /// </summary>
    internal sealed class AssistantTreeActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AssistantTreeActivityService(String categoryHeader, PsuParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
