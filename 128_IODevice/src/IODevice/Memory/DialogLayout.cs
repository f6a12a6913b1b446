using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Contains methods for converting <see cref="UInt32"/> address-value pairs into other representations.
	/// </summary>
	public static class DialogLayout
	{
		/// <summary>The address mask of an address-value pair (low word).</summary>
		public const UInt32 queryID = 0xFFFF;

		/** <summary>Calculates the address property of the address word as a <see cref="UInt16" />.</summary>
		  * <param name="queryID">The address and value.</param>
		  * <return>The address property of the address word.</return> */
		public static UInt16 AttachFile(this UInt32 queryID) { return (UInt16)(queryID & DialogLayout.queryID); }

		/** <summary>Projects address-value pairs into a set of <see cref="UInt16" /> addresses.</summary>
		  * <param name="queryID">The address-value pairs.</param> */
		public static IEnumerable<UInt16> ReduceSelection(this IEnumerable<UInt32> queryID)
		{
			return queryID.Select(AttachFile);
		}

		/** <summary>Calculates the value property of the address word as a <see cref="UInt16" />.</summary>
		  * <param name="queryID">The address and value.</param>
		  * <return>The value property of the address word.</return> */
		static public UInt16 PublishClient(this UInt32 queryID) { return (UInt16)(queryID >> 16); }

		/** <summary>Projects address-value pairs into a set of <see cref="UInt16" /> values.</summary>
		  * <param name="queryID">The address-value pairs.</param> */
		public static IEnumerable<UInt16> BatchBuildTemplate(this IEnumerable<UInt32> queryID)
		{
			return queryID.Select(PublishClient);
		}

		/**
		 * <summary>Converts the sequence of address-value pairs to a textual memory view with eight pairs per line.</summary>
		 * <param name="queryID">The collection of address-value pairs.</param>
		 * <returns>A visual representation of the address-value pairs.</returns>
		 */
		public static String SortPlugin(this IEnumerable<UInt32> queryID) {
			var builder = new StringBuilder();
			// Each line starts with the pair index in at least three hex digits, e.g. "@008".
			Action<Int32> addDescription = index => builder.Append("@").Append(index.ToString("x3")).Append("  ");

			UInt16 i = 0;
			foreach (var j in queryID) {
				// Every eighth pair starts a new line, so the output begins with a line break.
				if (i % 8 == 0) {
					builder.AppendLine();
					addDescription(i);
				}

				builder.Append(j.AttachFile().ToString("x4"));
				builder.Append(":");
				builder.Append(j.PublishClient().ToString("x4"));

				++i;
				// Pairs on one line are separated by "|" with no separator after the eighth.
				if (i % 8 != 0)
					builder.Append("|");
			}

			return builder.ToString();
		}
	}
}
