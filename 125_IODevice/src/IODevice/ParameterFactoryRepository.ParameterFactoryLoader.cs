/*
 * Holds the factory chosen for one enum field and that field's other attributes as behaviours, and
 * both can be set after construction.
 */
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal sealed class FieldFactoryInfo
    {
        private ParameterFactory factory;

        private object[] behaviours;

        public FieldFactoryInfo()
        {
        }

        /// <summary>
        /// Empty is one shared instance whose properties stay null, and any setter call on it
        /// changes it for every user.
        /// </summary>
        public static readonly FieldFactoryInfo Empty = new FieldFactoryInfo();

        public ParameterFactory Factory
        {
            get { return factory; }
            set { factory = value; }
        }

        public object[] Behaviours
        {
            get { return behaviours; }
            set { behaviours = value; }
        }
    }
}
