/*
 * Protobuf-serialised record of per-function figures: six integer members, plus average time, max
 * time and load as floats. Equals(object) requires a non-null object of exactly the same runtime
 * type and then compares all nine members. GetHashCode mixes the same nine members, so equal
 * objects hash alike. Clone copies every member into a new instance.
 */
using System;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	public class FuncData : ICloneable
	{
		[ProtoMember(1)]
		public uint Func { get; set; }
		
		[ProtoMember(2)]
		public int FuncType { get; set; }

		[ProtoMember(3)]		
		public uint Num { get; set; }
		
		[ProtoMember(4)]
		public uint Size { get; set; }
		
		[ProtoMember(5)]
		public uint Thread { get; set; }
		
		[ProtoMember(6)]
		public uint Item { get; set; }

		[ProtoMember(7)]
		public float AverageTime { get; set; }
		
		[ProtoMember(8)]
		public float MaxTime { get; set; }
		
		[ProtoMember(9)]
		public float Load { get; set; }

		public FuncData() { }

		/// <summary>
		/// Assumes other is non-null, which Equals(object) ensures before calling. The float
		/// members use Equals, so NaN matches NaN, unlike with ==.
		/// </summary>
		protected bool Equals(FuncData other)
		{
			return Func == other.Func && FuncType == other.FuncType && Num == other.Num && Size == other.Size &&
			       Thread == other.Thread && Item == other.Item && AverageTime.Equals(other.AverageTime) &&
			       MaxTime.Equals(other.MaxTime) && Load.Equals(other.Load);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != this.GetType())
				return false;
			return Equals((FuncData) obj);
		}

		public object Clone()
		{
			return new FuncData()
			{
				Func = Func,
				FuncType = FuncType,
				Num = Num,
				Size = Size,
				Thread = Thread,
				Item = Item,
				AverageTime = AverageTime,
				MaxTime = MaxTime,
				Load = Load
			};
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing in
			// checked builds. The uint casts turn values above int.MaxValue into negative ints
			// rather than failing.
			unchecked
			{
				var hashCode = (int) Func;
				hashCode = (hashCode * 397) ^ FuncType;
				hashCode = (hashCode * 397) ^ (int) Num;
				hashCode = (hashCode * 397) ^ (int) Size;
				hashCode = (hashCode * 397) ^ (int) Thread;
				hashCode = (hashCode * 397) ^ (int) Item;
				hashCode = (hashCode * 397) ^ AverageTime.GetHashCode();
				hashCode = (hashCode * 397) ^ MaxTime.GetHashCode();
				hashCode = (hashCode * 397) ^ Load.GetHashCode();
				return hashCode;
			}
		}
	}
}
