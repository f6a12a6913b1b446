using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A named parameter of a domain on the network, e.g. a device's gain, of its host's family.
    /// </summary>
    public abstract class Parameter
    {
        protected Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Families Family { get; set; }

        /// <summary>
        /// The domain the parameter is associated with, or null.
        /// </summary>
        public Domains.Domain Domain { get; internal set; }

        public abstract object Value { get; }

        /// <summary>
        /// Asks for a new value; false when the value is of the wrong type or is refused.
        /// </summary>
        public abstract bool RequestSetValue(object value);

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
