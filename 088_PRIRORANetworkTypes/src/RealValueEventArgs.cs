/*
 * Defines serializable event-argument types that carry real numbers, lists of regularities,
 * regularity/regular pairs, scroll steps and list selections, each marked for both protobuf-net
 * and DataContract serialization. Base classes name their subclasses with ProtoInclude tags so a
 * derived instance keeps its runtime type when it is sent as its base type. Most value types
 * follow one equality pattern: the typed Equals requires the exact same runtime type and then
 * compares only the payload, and GetHashCode is built from that same payload. RealValueEventArgs
 * keeps shared instances for 0, 1, 100 and -10000, which GetRealValueEventArgs and
 * SharedCommonValues.ShareCommonValue return in place of new objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// The ProtoInclude tag 100 is the protobuf field under which the AcceptsText subclass's data
	/// is nested inside this type's message, so it must stay stable and must not clash with any
	/// ProtoMember number declared on this class.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(AcceptsTextMappedLawRealPrepareEventArgs))]
	[DataContract]
	public class MappedLawRealPrepareEventArgs : RealPrepareEventArgs
	{
		[DataMember]
		[ProtoMember(1)]
		public IReadOnlyList<double> MappedControlRefPoints { get; set; }
		[DataMember]
		[ProtoMember(2)]
		public IReadOnlyList<double> MappedFunctionValues { get; set; }
		[DataMember]
		[ProtoMember(3)]
		public bool FirstSectionConstantValue { get; set; }
		[DataMember]
		[ProtoMember(4)]
		public bool LastSectionConstantValue { get; set; }

		/// <summary>
		/// True only when both lists are present, have equal length and hold at least two points;
		/// e.g. 3 control points with 3 values gives true, while 1 point with 1 value, or 3 points
		/// with 2 values, gives false.
		/// </summary>
		public bool MappingConfigured
		{
			get
			{
				return MappedControlRefPoints != null &&
					MappedFunctionValues != null &&
					MappedControlRefPoints.Count == MappedFunctionValues.Count &&
					MappedControlRefPoints.Count >= 2;
			}
		}
	}

	/// <summary>
	/// Adds no members; implementing IAcceptsTextValues is the only difference from
	/// RealPrepareEventArgs, so code that checks for that interface treats this prepare as able to
	/// take text.
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class AcceptsTextRealPrepareEventArgs : RealPrepareEventArgs, IAcceptsTextValues
	{ }

	[ProtoContract]
	[DataContract]
	public class AcceptsTextMappedLawRealPrepareEventArgs : MappedLawRealPrepareEventArgs, IAcceptsTextValues
	{ }

	/// <summary>
	/// Tags 100 to 104 each map one subclass into this message, so a DisplayRealValueEventArgs or
	/// other listed subclass deserializes as itself rather than as a plain RealValueEventArgs.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(DisplayRealValueEventArgs))]
	[ProtoInclude(101, typeof(InputRealValueEventArgs))]
	[ProtoInclude(102, typeof(CustomStringRealValueEventArgs))]
	[ProtoInclude(103, typeof(CustomStringsListRealValueEventArgs))]
	[ProtoInclude(104, typeof(DualRealValueEventArgs))]
	[DataContract]
	public class RealValueEventArgs : ValueEventArgs
	{
		/// <summary>
		/// Readonly, so the value set by a constructor cannot be changed later through this field;
		/// this is what lets the static instances below be shared.
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		public readonly double RealValue;
        
		/// <summary>
		/// Shared instances for common values; GetRealValueEventArgs and SharedCommonValues hand
		/// these out instead of allocating, so one object may be referenced by many callers at
		/// once.
		/// </summary>
		public static readonly RealValueEventArgs Zero = new RealValueEventArgs(0);
		public static readonly RealValueEventArgs One = new RealValueEventArgs(1);
		public static readonly RealValueEventArgs FaderClosedDB = new RealValueEventArgs(-10000.0);
		public static readonly RealValueEventArgs OneHundred = new RealValueEventArgs(100.0);
		/// <summary>
		/// Returns a shared instance for 0, 1, 100 or -10000 and a new object for anything else;
		/// e.g. 100.0 returns OneHundred, 99.5 allocates.
		/// </summary>
		public static RealValueEventArgs GetRealValueEventArgs(double realValue) => GetCommonRealValueEventArgs(realValue) ?? new RealValueEventArgs(realValue);

		/// <summary>
		/// Returns null when the value has no shared instance; SharedCommonValues relies on that
		/// null to keep the incoming object instead.
		/// </summary>
		internal static RealValueEventArgs GetCommonRealValueEventArgs(double realValue)
		{
			// Negative zero compares equal to 0, so -0.0 also maps to Zero.
			if (realValue == 0)
				return Zero;
			if (realValue == -10000)
				return FaderClosedDB;
			if (realValue == 100)
				return OneHundred;
			if (realValue == 1)
				return One;
			return null;
		}

		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer with halves going to the even neighbour,
		/// e.g. 2.5 gives 2 and 3.5 gives 4, and throws OverflowException for infinities or values
		/// outside the int range.
		/// </summary>
		public int RealValueAsInt => Convert.ToInt32(RealValue);

		/// <summary>
		/// Parameterless constructor for serializers; RealValue stays 0 and the NaN assert is not
		/// run.
		/// </summary>
		public RealValueEventArgs()
		{
		}

		public RealValueEventArgs(double realValue)
		{
            // Infinities pass this check; only NaN is rejected.
            PriroraAssert.Assert(!double.IsNaN(realValue), "realValue should always be a valid number (or infinity)");
			RealValue = realValue;
		}

		public RealValueEventArgs(double realValue, short surfaceId) : this(realValue)
		{
			SurfaceId = surfaceId;
		}

		public override string ToString() => $"{base.ToString()} {RealValue}";

		public override string ToDisplayString()
		{
			// A fresh NumberFormatInfo keeps the default '.' separator and '-' sign and only swaps
			// the infinity symbols, so -10000 shows as "-10000.00", 3.14159 as "3.14" and positive
			// infinity as "∞".
			var numberFormatProvider = new NumberFormatInfo { NegativeInfinitySymbol = "-∞", PositiveInfinitySymbol = "∞" };
			return RealValue.ToString("F2", numberFormatProvider);
		}

		/// <summary>
		/// Equal only when the values match under double.Equals and both objects have the same
		/// runtime type; the SurfaceId passed to the second constructor takes no part in the
		/// comparison.
		/// </summary>
		public bool Equals(RealValueEventArgs other)
		{
			if (other == null)
				return false;

			if (!RealValue.Equals(other.RealValue))
				return false;

			// The exact-type check makes, e.g., a DisplayRealValueEventArgs holding 5 unequal to a
			// plain RealValueEventArgs holding 5.
			return other.GetType() == GetType();
		}

		public override bool Equals(object obj)
		{
			// Both operands are typed as object here, so this is a reference comparison that
			// short-cuts comparing an instance with itself.
			if (obj == this)
				return true;
			return Equals(obj as RealValueEventArgs);
		}

		/// <summary>
		/// Hashes only RealValue, matching the fields that Equals compares.
		/// </summary>
		public override int GetHashCode() => RealValue.GetHashCode();
	}

	[KnownType(typeof(LayerContentsValueEventArgs))]
	[ProtoContract]
	[ProtoInclude(100, typeof(LayerContentsValueEventArgs))]
	[DataContract]
	public class RegularAndRegularityListValueEventArgs : ValueEventArgs
	{
		/// <summary>
		/// Private field serialized directly; callers see it only through the read-only view below.
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		private List<RegularAndRegularity> m_regularAndRegularities;
		public IReadOnlyList<RegularAndRegularity> RegularAndRegularities => m_regularAndRegularities;

		public RegularAndRegularityListValueEventArgs()
		{
			m_regularAndRegularities = new List<RegularAndRegularity>();
		}

		/// <summary>
		/// Stores the passed list itself, not a copy, so later changes made by the caller through
		/// that list show up in this object.
		/// </summary>
		public RegularAndRegularityListValueEventArgs(List<RegularAndRegularity> regularAndRegularities)
		{
			m_regularAndRegularities = regularAndRegularities;
		}

		public override string ToString() => $"{base.ToString()} {m_regularAndRegularities.AsString(false, false, ", ", null, null)}";

		public bool Equals(RegularAndRegularityListValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			// SequenceEqual compares element by element in order, so the same entries in a
			// different order make the objects unequal.
			return RegularAndRegularities.SequenceEqual(other.RegularAndRegularities);
		}

		public override bool Equals(object obj) => Equals(obj as RegularAndRegularityListValueEventArgs);

		public override int GetHashCode() => RegularAndRegularities.GetHashCodeOfEnumerable();
	}

	[ProtoContract]
	[DataContract]
	public class RegularityIntListValueEventArgs : IntListValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private AssignerRegularity m_representedRegularityValue;
		public AssignerRegularity RepresentedRegularityValue
		{
			get => m_representedRegularityValue;
			set => m_representedRegularityValue = value;
		}

		/// <summary>
		/// The int list goes to the base constructor; this class adds only the regularity the list
		/// stands for.
		/// </summary>
		public RegularityIntListValueEventArgs(AssignerRegularity representedRegularityValue, List<int> intListValue) : base(intListValue)
		{
			m_representedRegularityValue = representedRegularityValue;
		}

		public RegularityIntListValueEventArgs()
		{
		}

		public override string ToString() => $"{base.ToString()} {m_representedRegularityValue}";

		/// <summary>
		/// Puts the regularity first and then the base display text, e.g. "&lt;regularity&gt;:
		/// &lt;list display&gt;".
		/// </summary>
		public override string ToDisplayString() => $"{m_representedRegularityValue}: {base.ToDisplayString()}";
	}

	[ProtoContract]
	[DataContract]
	public class RegularityListValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public List<AssignerRegularity> Regularities { get; set; }

		public RegularityListValueEventArgs()
		{
			Regularities = new List<AssignerRegularity>();
		}

		/// <summary>
		/// Keeps the caller's list by reference; no copy is made.
		/// </summary>
		public RegularityListValueEventArgs(List<AssignerRegularity> regularities)
		{
			Regularities = regularities;
		}

		public bool Equals(RegularityListValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			return Regularities.SequenceEqual(other.Regularities);
		}

		public override bool Equals(object obj) => Equals(obj as RegularityListValueEventArgs);

		/// <summary>
		/// A null list hashes to 0; otherwise the hash comes from the entries.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 0;
			if (Regularities != null)
			{
				result = Regularities.GetHashCodeOfEnumerable();
			}
			return result;
		}
	}

	/// <summary>
	/// Carries DataMember and ProtoMember fields and contract attributes on the class itself.
	/// </summary>
	[ProtoContract]
	[DataContract]
	public class RegularityRegularAndIndexListValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private List<RegularityRegularAndIndex> m_regularityRegularAndIndices;
		public IReadOnlyList<RegularityRegularAndIndex> RegularityRegularAndIndices => m_regularityRegularAndIndices;

		public RegularityRegularAndIndexListValueEventArgs()
		{
			m_regularityRegularAndIndices = new List<RegularityRegularAndIndex>();
		}

		/// <summary>
		/// Keeps the caller's list by reference, like the list types above.
		/// </summary>
		public RegularityRegularAndIndexListValueEventArgs(List<RegularityRegularAndIndex> regularityRegularAndIndices)
		{
			m_regularityRegularAndIndices = regularityRegularAndIndices;
		}

		public override string ToString() => $"{base.ToString()} {m_regularityRegularAndIndices.AsString(false, false, ", ", null, null)}";

		public bool Equals(RegularityRegularAndIndexListValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			return RegularityRegularAndIndices.SequenceEqual(other.RegularityRegularAndIndices);
		}

		public override bool Equals(object obj) => Equals(obj as RegularityRegularAndIndexListValueEventArgs);

		public override int GetHashCode() => RegularityRegularAndIndices.GetHashCodeOfEnumerable();
	}

	[ProtoContract]
	[DataContract]
	public class RegularityRegularIndexValueEventArgs : RegularityRegularValueEventArgs
	{
		/// <summary>
		/// Number 1 does not clash with the base's ProtoMember(1) because protobuf-net writes a
		/// subclass's members in a separate nested message under the base's ProtoInclude tag 100.
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		public int Index { get; private set; }

		public override string ToString() => $"{base.ToString()} {Index}";

		/// <summary>
		/// The "000" format pads to at least three digits, so Regular 7 and Index 12 show as "007
		/// (012)", while 1234 stays "1234".
		/// </summary>
		public override string ToDisplayString() => $"{AssignerRegularityHelper.Label(Regularity)} {Regular:000} ({Index:000})";

		public RegularityRegularIndexValueEventArgs()
		{
			Index = 0;
		}

		public RegularityRegularIndexValueEventArgs(AssignerRegularity regularity, int regular, int index) : base(regularity, regular)
		{
			Index = index;
		}

		public RegularityRegularIndexValueEventArgs(RegularAndRegularity regularityAndRegular, int index)
            : this(regularityAndRegular.Regularity, regularityAndRegular.Regular, index)
		{
		}

		public RegularityRegularIndexValueEventArgs(RegularityRegularAndIndex regularityRegularAndIndex)
            : this(regularityRegularAndIndex.Regularity, regularityRegularAndIndex.Regular, regularityRegularAndIndex.Index)
		{
		}

		public bool Equals(RegularityRegularIndexValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			// base.Equals binds to
			// RegularityRegularValueEventArgs.Equals(RegularityRegularValueEventArgs), which
			// rechecks the type and compares Regularity and Regular; Index is then compared here.
			return base.Equals(other) && Index == other.Index;
		}

		public override bool Equals(object obj) => Equals(obj as RegularityRegularIndexValueEventArgs);

		/// <summary>
		/// Multiplication binds before XOR, so this is (base hash × 263) ^ Index, with overflow
		/// wrapping in unchecked arithmetic; e.g. a base hash of 10 and Index 3 gives 2630 ^ 3 =
		/// 2629.
		/// </summary>
		public override int GetHashCode() => base.GetHashCode() * 263 ^ Index;

		/// <summary>
		/// Built by the parameterless constructor, so it holds AssignerRegularity.NotSet, Regular 0
		/// and Index 0.
		/// </summary>
		public static readonly RegularityRegularIndexValueEventArgs NotSet = new RegularityRegularIndexValueEventArgs();
	}

	[ProtoContract]
	[DataContract]
	public class RegularityRegularPrepareEventArgs : PrepareEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		private AssignerRegularity[] m_validRegularities;

		/// <summary>
		/// The getter returns the stored array itself typed as IEnumerable, while the setter copies
		/// the given sequence into a new array; null is kept as null.
		/// </summary>
		public IEnumerable<AssignerRegularity> ValidRegularities
		{
			get => m_validRegularities;
			set => m_validRegularities = value?.ToArray();
		}

		public RegularityRegularPrepareEventArgs()
		{
			m_validRegularities = null;
		}
	}

	/// <summary>
	/// Tag 100 lets a RegularityRegularIndexValueEventArgs sent as this base type come back with
	/// its Index.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(RegularityRegularIndexValueEventArgs))]
	[DataContract]
	public class RegularityRegularValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public AssignerRegularity Regularity { get; private set; }
		[ProtoMember(2)]
		[DataMember]
		public int Regular { get; private set; }

		public static readonly RegularityRegularValueEventArgs NotSet = new RegularityRegularValueEventArgs();

		public override string ToString() => $"{base.ToString()} {Regularity} {Regular}";

		public override string ToDisplayString() => $"{AssignerRegularityHelper.Label(Regularity)} {Regular:000}";

		/// <summary>
		/// Sets the NotSet markers that the shared NotSet instance relies on.
		/// </summary>
		public RegularityRegularValueEventArgs()
		{
			Regularity = AssignerRegularity.NotSet;
			Regular = 0;
		}

		public RegularityRegularValueEventArgs(AssignerRegularity regularity, int regular)
		{
			Regularity = regularity;
			Regular = regular;
		}

		public RegularityRegularValueEventArgs(RegularAndRegularity regularAndRegularity)
		{
			Regularity = regularAndRegularity.Regularity;
			Regular = regularAndRegularity.Regular;
		}

		/// <summary>
		/// Builds a new RegularAndRegularity on each access from the two stored fields.
		/// </summary>
		public RegularAndRegularity RegularAndRegularity => new RegularAndRegularity(Regularity, Regular);

		public bool Equals(RegularityRegularValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			return Regularity == other.Regularity && Regular == other.Regular;
		}

		public override bool Equals(object obj) => Equals(obj as RegularityRegularValueEventArgs);

		/// <summary>
		/// Shift binds before XOR: the regularity's numeric value moves to the upper 16 bits and
		/// Regular is XORed in; e.g. a regularity with numeric value 2 and Regular 5 gives 131072 ^
		/// 5 = 131077.
		/// </summary>
		public override int GetHashCode() => Convert.ToInt32(Regularity, CultureInfo.InvariantCulture) << 16 ^ Regular;
	}

	[ProtoContract]
	[DataContract]
	public class RegularValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public string Name { get; set; }
		[ProtoMember(2)]
		[DataMember]
		public int Regular { get; set; }
		[ProtoMember(3)]

		[DataMember]
		public AssignerRegularity Regularity { get; set; }
		[ProtoMember(4)]

		[DataMember]
		public int Index { get; set; }

		public override string ToString() => $"{base.ToString()} {Name} {Regularity} {Regular} {Index}";

		/// <summary>
		/// Display order is regularity label, Index, then Regular padded to three digits, which
		/// differs from the field order used by ToString.
		/// </summary>
		public override string ToDisplayString() => $"{AssignerRegularityHelper.Label(Regularity)} {Index} {Regular:000}";

		public RegularValueEventArgs()
		{
			Name = null;
		}

		public RegularValueEventArgs(string name, int regular, AssignerRegularity regularity, int index)
		{
			Name = name;
			Regular = regular;
			Regularity = regularity;
			Index = index;
		}

		public bool Equals(RegularValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.GetType() != GetType())
				return false;

			// Names compare ordinally and two null names count as equal, since the static
			// string.Equals accepts nulls.
			return string.Equals(Name, other.Name, StringComparison.Ordinal) && Regular == other.Regular && Regularity == other.Regularity && Index == other.Index;
		}

		public override bool Equals(object obj) => Equals(obj as RegularValueEventArgs);

		/// <summary>
		/// XOR combines all four fields, so, e.g., Regular 3 with Index 5 hashes the same as
		/// Regular 5 with Index 3; Equals still tells them apart.
		/// </summary>
		public override int GetHashCode() => (Name?.GetHashCode() ?? 0) ^ Regular ^ Convert.ToInt32(Regularity, CultureInfo.InvariantCulture) ^ Index;
	}

	[ProtoContract]
	[DataContract]
	public class ScrollPrepareEventArgs : PrepareEventArgs, IMightRequestScrollInput
	{
		/// <summary>
		/// Always true; checks that test IMightRequestScrollInput read this to decide whether
		/// scroll input is wanted.
		/// </summary>
		public bool RequestsScrollInput => true;
	}

	[ProtoContract]
	[DataContract]
	public class ScrollValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public int ScrollValue { get; private set; }

		public ScrollValueEventArgs()
		{
		}

		public ScrollValueEventArgs(int scrollValue)
		{
			ScrollValue = scrollValue;
		}

		public ScrollValueEventArgs(int scrollValue, short surfaceId) : this(scrollValue)
		{
			SurfaceId = surfaceId;
		}

		public override string ToString() => $"{base.ToString()}{ScrollValue}";

		/// <summary>
		/// Requires the same runtime type and then compares only ScrollValue.
		/// </summary>
		public bool Equals(ScrollValueEventArgs other)
		{
			if (other == null)
				return false;

			if (other.GetType() != GetType())
				return false;

			return ScrollValue.Equals(other.ScrollValue);
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			return Equals(obj as ScrollValueEventArgs);
		}

		/// <summary>
		/// The scroll value itself serves as the hash, matching what Equals compares.
		/// </summary>
		public override int GetHashCode() => ScrollValue;
	}

	[ProtoContract]
	[DataContract]
	public class SelectableItemListPrepareArgs : PrepareEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public IReadOnlyList<string> StringList { get; set; }
		[ProtoMember(2)]
		[DataMember]
		public int SelectedStringIndex { get; set; }

		public SelectableItemListPrepareArgs()
		{
			StringList = new List<string>();
		}

		/// <summary>
		/// The index is stored as given and is not checked against the length of the list.
		/// </summary>
		public SelectableItemListPrepareArgs(List<string> stringList, int selectedIndex)
		{
			StringList = stringList;
			SelectedStringIndex = selectedIndex;
		}

		/// <summary>
		/// Entries are joined with ", ", e.g. a list of "A" and "B" with index 1 gives "...
		/// StringList entries : A, B. Selected index : 1".
		/// </summary>
		public override string ToString() => $"{base.ToString()} StringList entries : {string.Join(", ", StringList)}. Selected index : {SelectedStringIndex}";
	}

	[ProtoContract]
	[DataContract]
	public class SelectableItemListValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public int SelectedStringIndex { get; private set; }

		public SelectableItemListValueEventArgs()
		{
		}

		public SelectableItemListValueEventArgs(int selectedIndex)
		{
			SelectedStringIndex = selectedIndex;
		}

		public override string ToString() => $"{base.ToString()} {SelectedStringIndex}";

		/// <summary>
		/// Invariant culture keeps the digits free of local formatting.
		/// </summary>
		public override string ToDisplayString() => SelectedStringIndex.ToString(CultureInfo.InvariantCulture);

		public bool Equals(SelectableItemListValueEventArgs other)
		{
			if (other == null)
				return false;

			if (other.GetType() != GetType())
				return false;

			return SelectedStringIndex.Equals(other.SelectedStringIndex);
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			return Equals(obj as SelectableItemListValueEventArgs);
		}

		public override int GetHashCode() => SelectedStringIndex.GetHashCode();
	}
}
