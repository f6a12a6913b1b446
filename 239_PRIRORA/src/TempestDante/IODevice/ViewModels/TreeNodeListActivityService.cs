/*
 * An attribute that marks an assignable control with a category header and a
 * TemperatureSensorParameterId.
 */
using System;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// Its constructor passes both arguments to the base unchanged, with null as the base's third
    /// argument.
    /// </summary>
    internal sealed class TreeNodeListActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeNodeListActivityService(String categoryHeader, TemperatureSensorParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
