using System;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// A DAW control message with the index (channel or strip) it applies to. Two instances with
    /// the same message and index are equal, so either can be used as a lookup key.
    /// </summary>
    public class ControlMessageAndIndex : IEquatable<ControlMessageAndIndex>
    {
        public ControlMessageAndIndex(DawControlMessage messageType, int index)
        {
            MessageType = messageType;
            Index = index;
        }

        public DawControlMessage MessageType { get; }

        public int Index { get; }

        public bool Equals(ControlMessageAndIndex other)
        {
            return other != null && MessageType == other.MessageType && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ControlMessageAndIndex);
        }

        public override int GetHashCode()
        {
            return ((int)MessageType * 397) ^ Index;
        }
    }
}
