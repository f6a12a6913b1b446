/*
 * Pairs an optional parameter factory with the other attribute objects found on one enum field;
 * instances are filled in through the property setters.
 */
using PRIRORA.IODevice.Behaviours;
using Util = PRIRORA.Utils;

using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Control
{
    // class FieldBinding

    internal sealed class FieldBinding
    {
        private ParameterFactory factory;
        private object[] behaviours;

        /// <summary>
        /// Shared instance whose Factory and Behaviours both start as null.
        /// </summary>
        public static readonly FieldBinding Empty = new FieldBinding();

        public ParameterFactory Factory
        {
            get { return this.factory; }
            set { this.factory = value; }
        }

        public object[] Behaviours
        {
            get { return this.behaviours; }
            set { this.behaviours = value; }
        }
    }
}
