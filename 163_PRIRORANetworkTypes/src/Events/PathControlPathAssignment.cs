namespace PRIRORA.NetworkTypes.Events
{
	using System;
	using System.Runtime.Serialization;
	using System.Text;
	using ProtoBuf;

	/// <summary>
	///     Class containing path assignment information about path control.
	/// </summary>
	[ProtoContract]
	[DataContract]
	public struct PathControlPathAssignment : IEquatable<PathControlPathAssignment>
	{
		/// <summary>
		///     The regularity of path control path assignment.
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		private AssignerRegularity m_regularity;

		/// <summary>
		///     The regular state of path control.
		/// </summary>
		[ProtoMember(2)]
		[DataMember]
		private int m_regular;

		/// <summary>
		///     The path control index.
		/// </summary>
		[DataMember]
		[ProtoMember(3)]
		private int m_pathControlIndex;

		#region Public Properties

		/// <summary>
		///     Gets or sets the regularity state info of path control.
		/// </summary>
		public AssignerRegularity Regularity
		{
			get { return m_regularity; }
			set { m_regularity = value; }
		}

		/// <summary>
		///     Gets or sets the regular path control.
		/// </summary>
		public int Regular
		{
			get { return m_regular; }
			set { m_regular = value; }
		}

		/// <summary>
		///     Gets or sets the path control index.
		/// </summary>
		public int PathControlIndex
		{
			get { return m_pathControlIndex; }
			set { m_pathControlIndex = value; }
		}

		#region Overrides

		/// <inheritdoc />
		public override string ToString()
		{
			// The builder is seeded with one space, so the text always starts with a space, e.g. "
			// <regularity> 1 Path Control Index 2".
			var builder = new StringBuilder(" ");

			builder.Append(string.Format("{0} ", m_regularity));
			builder.Append(string.Format("{0} ", m_regular));
			builder.Append(string.Format("Path Control Index {0}", m_pathControlIndex));

			return builder.ToString();
		}

		#region Public Methods and Operators

		/// <summary>
		///     Method that checks by value. As a struct it is by value, but added just for future proofing
		/// </summary>
		/// <param name="other">Comparison value</param>
		/// <returns>A bool, true for same value.</returns>
		public bool Equals(PathControlPathAssignment other)
		{
			// Compares exactly the three fields the hash uses, so equal values always produce
			// equal hash codes.
			return m_regularity == other.m_regularity && m_regular == other.m_regular &&
				   m_pathControlIndex == other.m_pathControlIndex;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Null or any other boxed type returns false; the unboxing cast only runs after the
			// type test passes.
			return obj != null && obj is PathControlPathAssignment && Equals((PathControlPathAssignment) obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				// Starts from the enum's integer value, then folds in each field by multiplying by
				// 397 and XOR-ing; unchecked lets the multiply wrap instead of throwing. Example:
				// regularity 0, regular 1, index 2 gives (0*397)^1 = 1, then (1*397)^2 = 399.
				var hashCode = (int) m_regularity;
				hashCode = (hashCode * 397) ^ m_regular;
				hashCode = (hashCode * 397) ^ m_pathControlIndex;
				return hashCode;
			}
		}

		/// <summary>
		///     Checks if left equals right
		/// </summary>
		/// <param name="left"> Left half of operator </param>
		/// <param name="right"> Right half of operator </param>
		/// <returns> A bool, true if the same value. </returns>
		public static bool operator == (PathControlPathAssignment left, PathControlPathAssignment right)
		{
			return left.Equals(right);
		}

		/// <summary>
		///     Checks if left is not equal to right.
		/// </summary>
		/// <param name="left"> Left half of exclusion </param>
		/// <param name="right"> Right half of exclusion. </param>
		/// <returns> A bool, true for different values. </returns>
		public static bool operator != (PathControlPathAssignment left, PathControlPathAssignment right)
		{
			return !left.Equals(right);
		}
		#endregion

		#endregion

		#endregion
	}
}
