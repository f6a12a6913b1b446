using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Permissions;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A named parameter of a domain on the network, e.g. a device's gain, of its host's family.
    /// </summary>
    [KnownType("GetKnownTypes")]
    public abstract class Parameter
    {
        private static readonly HashSet<Type> s_knownTypes = new HashSet<Type>();

        protected Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Families Family { get; set; }

        /// <summary>
        /// How the value is shown.
        /// </summary>
        public DisplayAs DisplayAs { get; set; }

        /// <summary>
        /// Makes parameter types declared outside this assembly known to the serializer of
        /// parameters; a type added twice is known once.
        /// </summary>
        public static void AddKnownTypes(params Type[] types)
        {
            lock (s_knownTypes)
            {
                s_knownTypes.UnionWith(types);
            }
        }

        private static IEnumerable<Type> GetKnownTypes()
        {
            lock (s_knownTypes)
            {
                return new List<Type>(s_knownTypes);
            }
        }

        /// <summary>
        /// The domain the parameter is associated with, or null.
        /// </summary>
        public Domains.Domain Domain { get; internal set; }

        public abstract object Value { get; }

        /// <summary>
        /// Asks for a new value; false when the value is of the wrong type or is refused.
        /// </summary>
        public abstract bool RequestSetValue(object value);

        /// <summary>
        /// Attaches a controller to this parameter with a control level: the controller leaves any
        /// parameter it was attached to. Attaching it again changes its control level.
        /// </summary>
        public void Attach(IMapsToParameter controller, ControlLevel controlLevel)
        {
            controller.MapToParameter(this, controlLevel);
        }

        /// <summary>
        /// Detaches a controller attached to this parameter; a controller attached elsewhere, or
        /// to nothing, is left as it is.
        /// </summary>
        public void Detach(IMapsToParameter controller)
        {
            if (controller.Parameter == this)
            {
                controller.UnmapFromParameter(this);
            }
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
