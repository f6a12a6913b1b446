/*
 * Wraps a LoadData snapshot and a LoadDataRequest value as a value event, serialized under
 * protobuf tags 1 and 2.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class LoadDataValueEventArgs : ValueEventArgs
	{
		[DataMember, ProtoMember(1)]
		public LoadData LoadData { get; private set; }

		[DataMember, ProtoMember(2)]
		public LoadDataRequest LoadDataRequest { get; private set; }

		/// <summary>
		/// Reports false because the wrapped LoadData has public setters and lists that can change
		/// after this object is built.
		/// </summary>
		public override bool CanBeConsideredImmutable => false;

		public LoadDataValueEventArgs(LoadData loadData, LoadDataRequest request = LoadDataRequest.None)
		{
			LoadData = loadData;
			LoadDataRequest = request;
		}

		public LoadDataValueEventArgs() { }

		public bool Equals(LoadDataValueEventArgs other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(other, this))
				return true;

			if (other.GetType() != GetType())
				return false;

			// object.Equals handles a null LoadData on either side, so two events with no data and
			// the same request compare equal.
			return object.Equals(LoadData, other.LoadData) && LoadDataRequest == other.LoadDataRequest;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as LoadDataValueEventArgs);
		}

		public override object Clone()
		{
			// Deep copy: LoadData.Clone gives the copy its own lists, and a null LoadData stays
			// null.
			return new LoadDataValueEventArgs(LoadData == null ? null : LoadData.Clone() as LoadData, LoadDataRequest);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = (LoadData != null ? LoadData.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)LoadDataRequest;
				return hashCode;
			}
		}
	}
}
