/*
 * Wraps one GpioCollection as an event value that can be serialized and is reported as not
 * immutable.
 */
using PRIRORA.NetworkTypes.GpioLib;
using System.Runtime.Serialization;

using ProtoBuf;
using System.Diagnostics.CodeAnalysis;
namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class GpioCollectionValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private GpioCollection m_gpioCollection;

        /// <summary>
        /// Reports false, because the collection is exposed by reference and can be changed after
        /// sending.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        //Constructors
        public GpioCollectionValueEventArgs(GpioCollection states)
        {
            this.m_gpioCollection = states;
        }

        /// <summary>
        /// Leaves the collection null until a serializer fills it.
        /// </summary>
        public GpioCollectionValueEventArgs() : base()
        { }

        //Getters
        public GpioCollection GpioCollection
        { get { return m_gpioCollection; } }

    }
}
