using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// Public extension methods declarations for <see cref="Domain"/>.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="Domain" />
	///
	internal static class EmulatorResolver
	{
		/// <summary>
		/// <para>
		/// Sets the marker layer flag on the specified domain.
		/// </para>
		/// </summary>
		/// 
		/// <param name="input">
		/// <para>
		/// The domain on which to set the flag.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="Domain"/>
		/// 
		public static void BuildMemory(this Domain input)
		{
			// Setting the flag is idempotent; other layer bits are kept.
			input.Layers |= Layers.BitFlag1;
		}

		/// <summary>
		/// <para>
		/// Clears the marker layer flag on the specified domain.
		/// </para>
		/// </summary>
		/// 
		/// <param name="output">
		/// <para>
		/// The domain on which to clear the flag.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="Domain"/>
		/// 
		public static void ClonePane(this Domain output)
		{
			// Only the marker bit is cleared; unchecked keeps the complement of the flag from
			// being rejected as out of range for the enum's underlying type.
			output.Layers &= unchecked(~Layers.BitFlag1);
		}

		/// <summary>
		/// <para>
		/// Determines whether the marker layer flag is set on the specified domain.
		/// </para>
		/// </summary>
		/// 
		/// <param name="input">
		/// <para>
		/// The domain to test.
		/// </para>
		/// </param>
		/// 
		/// <returns>
		/// <para>
		/// <c>true</c> if the flag is set; otherwise, <c>false</c>.
		/// </para>
		/// </returns>
		/// 
		public static bool LoadActivity(this Domain input)
		{
			return input.Layers.HasBitFlag(Layers.BitFlag1);
		}

		/// <summary>
		/// <para>
		/// Determines whether the marker layer flag is not set on the specified domain.
		/// </para>
		/// </summary>
		/// 
		/// <param name="input">
		/// <para>
		/// The domain to test.
		/// </para>
		/// </param>
		/// 
		/// <returns>
		/// <para>
		/// <c>true</c> if the flag is not set; otherwise, <c>false</c>.
		/// </para>
		/// </returns>
		/// 
		public static bool IncreaseAction(this Domain input)
		{
			// Always the exact negation of LoadActivity.
			return !input.Layers.HasBitFlag(Layers.BitFlag1);
		}

		/// <summary>
		/// <para>
		/// Decomposes the <see cref="Tuple{T1, T2}"/> instance of the same component type into an
		/// <see cref="IEnumerable{TSource}"/>.
		/// </para>
		/// </summary>
		/// 
		/// <typeparam name="T">
		/// <para>
		/// The common component type of <paramref name="tuple"/> object.
		/// </para>
		/// </typeparam>
		/// 
		/// <param name="tuple">
		/// <para>
		/// The two-component <see cref="Tuple{T1, T2}"/> instance to decompose into an
		/// <see cref="IEnumerable{TSource}"/>.
		/// </para>
		/// </param>
		/// 
		/// <returns>
		/// <para>
		/// An <see cref="IEnumerable{TSource}"/> that contains the component elements of
		/// <paramref name="tuple"/>.
		/// </para>
		/// </returns>
		/// 
		public static IEnumerable<T> CloseStub<T>(this Tuple<T, T> tuple)
		{
			// Yields Item1 then Item2, lazily; a null tuple throws only when enumeration starts.
			yield return tuple.Item1;
			yield return tuple.Item2;
		}
	}
}
