using System.Reflection;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Enums
{
    [DataContract]
    [ProtoContract]
    public class EnumValueEventArgs<T> : ValueEventArgs 
    {
        /// <summary>
        /// The description comes from the enum field named by value.ToString(). A combined flags
        /// value or an undefined value matches no field, so GetField returns null and the value's
        /// name is used instead.
        /// </summary>
        public static EnumValueEventArgs<T> GetEnumValueEventArgs( T value )
        {
            FieldInfo field = typeof(T).GetField( value.ToString() );
            return new EnumValueEventArgs<T>( value, field != null ? field.GetDescription() : value.ToString() );
        }


        [DataMember]
        [ProtoMember(1)]
        public T Value { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string Description { get; private set; }

        public override string ToString()
        {
            return Description;
        }

        EnumValueEventArgs()
            : base()
        {
        }

        EnumValueEventArgs( T value, string description)
            : base()
        {
            Value = value;
            Description = description;
        }
    }
}
