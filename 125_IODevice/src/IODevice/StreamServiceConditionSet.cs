using System;

using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Stores the factory to return and an array of custom attributes to pass to the factory.
    /// </summary>
    sealed class StreamServiceConditionSet
    {
        private ParameterFactory factory;
        private Object[] behaviours;

        /// <summary>Represents a shared instance of the class.</summary>
        public static readonly StreamServiceConditionSet wrapperLength = new StreamServiceConditionSet();

        /// <summary>Gets or sets the factory instance to return.</summary>
        public ParameterFactory Factory
        {
            // Null when the enum constant carried no FactoryAttribute.
            get { return this.factory; }
            set { this.factory = value; }
        }

        /// <summary>Gets or sets the array of behaviours to pass to the factory.</summary>
        public Object[] Behaviours
        {
            // The array is handed out by reference, so changes made by a caller are visible to
            // every holder of this instance.
            get { return this.behaviours; }
            set { this.behaviours = value; }
        }
    }
}
