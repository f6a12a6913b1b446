/*
 * Holds one enum field's parameter factory together with the rest of that field's attributes, as
 * built per field by FileSettingsMethodTree; both properties are unchecked get/set wrappers over
 * private fields.
 */
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal sealed class DriveEventArgsMethodTree
    {
        /// <summary>
        /// Shared instance created when the type initializes, with Factory and Behaviours both
        /// null.
        /// </summary>
        public static readonly DriveEventArgsMethodTree outputCollection = new DriveEventArgsMethodTree();

        private ParameterFactory factory;

        private object[] behaviours;

        public ParameterFactory Factory
        {
            get
            {
                return factory;
            }
            set
            {
                factory = value;
            }
        }

        public object[] Behaviours
        {
            get
            {
                return behaviours;
            }
            set
            {
                behaviours = value;
            }
        }
    }
}
