using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The identity a device driver gives its net host, so that a device that integrates again
    /// finds the host it was given before. Two ids are equal when their texts are equal.
    /// </summary>
    public sealed class DeviceID : IEquatable<DeviceID>
    {
        public DeviceID(string id)
        {
            Id = id ?? string.Empty;
        }

        public string Id { get; private set; }

        public bool Equals(DeviceID other)
        {
            return other != null && string.Equals(Id, other.Id, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceID);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
