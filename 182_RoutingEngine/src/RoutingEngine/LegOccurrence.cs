using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents a keyword together with its leg occurrence.
   /// </summary>
   /// <typeparam name="T">
   ///    The type of which <see cref="Keyword" /> is.
   /// </typeparam>
   public sealed class LegOccurrence<T> : IEquatable<LegOccurrence<T>>, RegistryLayoutAspectToken where T : StreamSerializerAspectToken
   {
      /// <summary>
      /// Both fields are readonly, so the hash code stays stable while an instance is a dictionary
      /// key.
      /// </summary>
      private readonly T keyword;
      private readonly int occurrence;

      /// <summary>
      ///    Initializes a new instance of <see cref="LegOccurrence{T}" />.
      /// </summary>
      /// <param name="keyword">
      ///    The keyword.
      /// </param>
      /// <param name="occurrence">
      ///    The keyword's occurrence.
      /// </param>
      public LegOccurrence(T keyword, int occurrence) {
         this.keyword = keyword;
         this.occurrence = occurrence;
      }

      /// <summary>
      ///    Returns the keyword.
      /// </summary>
      /// <value>
      ///    The keyword.
      /// </value>
      public T Keyword { get { return keyword; } }

      /// <summary>
      ///    Returns the leg's occurrence with respect to <see cref="Keyword" />.
      /// </summary>
      /// <value>
      ///    The leg's occurrence.
      /// </value>
		public int Occurrence { get { return occurrence; } }

		#region Equality members

		/// <summary>
		/// Indicates whether the current <see cref="LegOccurrence{T}"/> is equal to the given one.
		/// </summary>
		/// <param name="other">The <see cref="LegOccurrence{T}"/> to compare to this <see cref="LegOccurrence{T}"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the current <see cref="LegOccurrence{T}"/>
		/// is equal to the given one; otherwise, <see langword="false"/>.
		/// </returns>
		public bool Equals(LegOccurrence<T> other)
		{
			if (ReferenceEquals(null, other))
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Equality depends on Keyword and Occurrence only, matching GetHashCode below.
			return EqualityComparer<T>.Default.Equals(Keyword, other.Keyword) && Occurrence == other.Occurrence;
		}

		/// <summary>
		/// Indicates whether this instance of <see cref="LegOccurrence{T}"/> and a specified object are equal.
		/// </summary>
		/// <param name="obj">The object to compare with the current instance.</param>
		/// <returns>
		/// <see langword="true"/> if the current instance equals the given object; otherwise, <see langword="false"/>.
		/// </returns>

		public override bool Equals(object obj)
		{
			return Equals(obj as LegOccurrence<T>);
		}
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for the current instance.</returns>
		public override int GetHashCode()
		{
			// Multiplying by the odd prime 397 spreads the keyword hash before XOR, so swapped
			// inputs rarely collide; overflow just wraps in unchecked context.
			return EqualityComparer<T>.Default.GetHashCode(Keyword)*397 ^ Occurrence;
		}

		#endregion

		#region RegistryLayoutAspectToken Members

		/// <summary>
		/// The copy shares the same Keyword instance; only the wrapper object is new.
		/// </summary>
		public object DeepClone() { return new LegOccurrence<T>(Keyword, Occurrence); }

		#endregion

      /// <summary>
      ///    Returns a diagnostic string representation of this instance.
      /// </summary>
      /// <returns>
      ///    A diagnostic string representation of this instance.
      /// </returns>
      public override string ToString() { return string.Format("{0} [leg {1}]", Keyword, Occurrence); }
   }
}
