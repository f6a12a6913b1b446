using System;

namespace PRIRORA.SolraLor.Parameters.Annotations
{
    /// <summary>
    /// Marks an enum entry (a parameter id) as mapped to a parameter of its host: the family of
    /// the host and the parameter's name, the entry's own name where none is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParameterMappingKeyAttribute : Attribute
    {
        public ParameterMappingKeyAttribute()
            : this(Families.Unknown, null)
        {
        }

        public ParameterMappingKeyAttribute(Families family)
            : this(family, null)
        {
        }

        public ParameterMappingKeyAttribute(Families family, string name)
        {
            Family = family;
            Name = name;
        }

        public Families Family { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The key of the parameter the entry maps to, matched by name.
        /// </summary>
        public ParameterMappingKey GetParameterMappingKey(Enum entry)
        {
            return new ParameterMappingKey(string.IsNullOrEmpty(Name) ? entry.ToString() : Name);
        }
    }
}
