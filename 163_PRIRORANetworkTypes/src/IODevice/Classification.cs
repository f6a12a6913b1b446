/*
 * Holds a device classification as a name plus a daisy-chain flag, serializable by both
 * DataContract and protobuf. Equality and hashing use only the name, compared ordinally, so two
 * instances with the same name but different flags are equal. The operators handle a null left
 * side and otherwise defer to Equals.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.IODevice
{
	[DataContract]
	[ProtoContract]
	public class Classification : IEquatable<Classification>, IDeepCloneable
	{
		[DataMember]
		[ProtoMember(1)]
		private readonly string m_name;

		[DataMember]
		[ProtoMember(2)]
		private readonly bool m_isDaisyChainable;

		public Classification(string name, bool isDaisyChainable = false)
		{
			m_name = name;
			m_isDaisyChainable = isDaisyChainable;
		}

		/// <summary>
		/// Leaves the name null and the flag false; GetHashCode then yields 0, and two such
		/// instances compare equal.
		/// </summary>
		public Classification()
		{

		}

		public static readonly Classification None = new Classification("None", isDaisyChainable: false);

		public string Name
		{
			get { return m_name; }
		}

		public virtual string UserFriendlyName
		{
			get { return Name; }
		}

		public virtual string DefaultName
		{
			get { return Name; }
		}

		public bool IsDaisyChainable
		{
			get { return m_isDaisyChainable; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as Classification;
			return !ReferenceEquals(other, null) && Equals(other);
		}

		public override int GetHashCode()
		{
			return m_name != null ? m_name.GetHashCode() : 0;
		}

		public bool Equals(Classification other)
		{
			if (ReferenceEquals(other, null))
				return false;

			return string.Equals(m_name, other.m_name, StringComparison.Ordinal);
		}

		public static bool operator ==(Classification left, Classification right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null);

			return left.Equals(right);
		}

		public static bool operator !=(Classification left, Classification right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// A shallow copy is enough here because both fields are an immutable string and a bool.
		/// </summary>
		public object DeepClone()
		{
			return MemberwiseClone();
		}
	}
}
